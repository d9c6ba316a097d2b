/*
 * Caches the required Animator, whose triggers LeaguesController sets, and forwards the private
 * OnUpdate to OnUpdateEvent, which LeaguesController handles to refresh league details.
 */
using UnityEngine;

namespace EvmeTra.UI.Menu.Leagues
{
    [RequireComponent(typeof(Animator))]
    public class LeagueInfoUpdater : MonoBehaviour
    {
        [System.NonSerialized]
        public Animator Animator;

        public System.Action OnUpdateEvent;

        private void Awake()
        {
            Animator = GetComponent<Animator>();
        }

        private void OnUpdate()
        {
            if (OnUpdateEvent != null) OnUpdateEvent();
        }
    }
}
