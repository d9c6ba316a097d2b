/*
 * Sets per-object shader values on an assigned renderer through a MaterialPropertyBlock, so the
 * renderer's shared material asset is not edited. The colour and burn setters store the value and
 * push it immediately. SetMeshRender must be called first, because values set before the renderer
 * exists are stored but not applied.
 */
using UnityEngine;

public class PerRendererData : MonoBehaviour
{
    private Color _curColor;
    private Renderer _renderer;
    private MaterialPropertyBlock _propBlock;

    private float _burn;

    private Vector4 _curVector = Vector4.zero;

    public Color DataColor
    {
        set
        {
            _curColor = value;
            UpdateColor();
        }

        get { return _curColor; }
    }

    public Vector4 DataVector
    {
        set
        {
            _curVector = value;
            UpdateVector();
        }
        get { return _curVector; }
    }

    /// <summary>
    /// Setting the renderer does not reapply values stored earlier. They take effect on the next
    /// colour or burn assignment.
    /// </summary>
    public Renderer SetMeshRender
    {
        set { _renderer = value; }
    }

    public float DataBurn
    {
        set
        {
            _burn = value;
            UpdateBurn();
        }
    }

    void UpdateColor()
    {
        if (_renderer == null)
        {
            return;
        }

        // The block is created lazily on first use and reused afterwards.
        if (_propBlock == null)
            _propBlock = new MaterialPropertyBlock();

        // Reading the renderer's current block first keeps properties set earlier, such as _Burn
        // when _Color is written.
        _renderer.GetPropertyBlock(_propBlock);
        _propBlock.SetColor("_Color", DataColor);
        _renderer.SetPropertyBlock(_propBlock);
    }

    void UpdateVector()
    {
    }

    void UpdateBurn()
    {
        if (_renderer == null)
        {
            return;
        }

        if (_propBlock == null)
            _propBlock = new MaterialPropertyBlock();

        _renderer.GetPropertyBlock(_propBlock);
        _propBlock.SetFloat("_Burn", _burn);
        _renderer.SetPropertyBlock(_propBlock);
    }

}
