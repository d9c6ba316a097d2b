/*
 * Empty marker component; PopupResultsView shows its object only for GameMode.TDM.
 */
namespace EvmeTra.UI.Game.PopupResults
{
    using UnityEngine;

    public class TeamDeathMatchResults : MonoBehaviour
    {
       

    }
}
