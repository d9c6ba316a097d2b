/*
 * Empty marker component; PopupResultsView shows its object only for GameMode.ED.
 */
namespace EvmeTra.UI.Game.PopupResults
{
    using UnityEngine;

    public class EvilDeadMatchResults : MonoBehaviour
    {

    }
}
