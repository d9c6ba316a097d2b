/*
 * Holds info objects for FFA, TDM and ED and makes only the one matching CurrentMode active when
 * OnUpdate runs; the Animator required by the attribute is cached in Awake.
 */
using UnityEngine;

namespace EvmeTra.UI.Menu.OwnGame
{
    [RequireComponent(typeof(Animator))]
    public class OwnGameGameMode : MonoBehaviour
    {
        [SerializeField]
        private GameObject GameModeInfoDM;

        [SerializeField]
        private GameObject GameModeInfoTDM;

        [SerializeField]
        private GameObject GameModeInfoED;

        [System.NonSerialized]
        public Animator Animator;

        [System.NonSerialized]
        public GameMode CurrentMode = GameMode.FFA;

        private void Awake()
        {
            Animator = GetComponent<Animator>();
        }

        private void OnUpdate()
        {
            GameModeInfoTDM.SetActive(CurrentMode == GameMode.TDM);
            GameModeInfoDM.SetActive(CurrentMode == GameMode.FFA);
            GameModeInfoED.SetActive(CurrentMode == GameMode.ED);
        }
    }
}
