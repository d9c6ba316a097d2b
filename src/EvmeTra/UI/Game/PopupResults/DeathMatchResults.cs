/*
 * Empty marker component; PopupResultsView shows its object only for GameMode.FFA.
 */
namespace EvmeTra.UI.Game.PopupResults
{
    using UnityEngine;

    public class DeathMatchResults : MonoBehaviour
    {

    }
}
