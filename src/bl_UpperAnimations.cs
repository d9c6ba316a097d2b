using UnityEngine;

/// <summary>
/// Keeps the upper-body layer of a character's Animator in step with its weapon state (aimed,
/// firing, reloading). bl_OnVisible turns m_Update off while no camera sees the character, which
/// saves the work.
/// </summary>
public class bl_UpperAnimations : MonoBehaviour
{
    public bool m_Update = true;

    private Animator _animator;
    private bl_PlayerSync _sync;

    void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
        _sync = GetComponentInParent<bl_PlayerSync>();
    }

    void Update()
    {
        if (!m_Update || _animator == null || _sync == null)
        {
            return;
        }
        string state = _sync.WeaponState;
        _animator.SetBool("Aimed", state == "Aimed" || state == "Firing");
        _animator.SetBool("Firing", state == "Firing");
        _animator.SetBool("Reloading", state == "Reloading");
    }
}
