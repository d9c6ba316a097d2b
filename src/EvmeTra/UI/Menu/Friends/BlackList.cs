/*
 * Declares an empty MonoBehaviour for the friends menu's black list.
 */
using UnityEngine;

namespace EvmeTra.UI.Menu.Friends
{
    public class BlackList : MonoBehaviour {

    }
}
