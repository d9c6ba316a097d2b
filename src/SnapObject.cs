/*
 * Empty component flagged to run in edit mode; it defines no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SnapObject : MonoBehaviour
{
}
