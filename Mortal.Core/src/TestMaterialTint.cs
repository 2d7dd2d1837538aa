/*
 * Keyboard test for a sprite material's _AddColor and _Color properties. Keys 1–3 set a
 * full-strength flash colour and Q/W set the base colour. While the flash alpha is above zero,
 * each frame fades it and pushes it to the material.
 */
namespace Mortal.Core
{
    using UnityEngine;
    public class TestMaterialTint : MonoBehaviour
    {
        private SpriteRenderer _spriteRenderer;
        private Material _material;

        private Color _addColor;

        private float _fadeSpeed = 6f;

        private void Awake()
        {
            this._spriteRenderer = this.GetComponent<SpriteRenderer>();
            // Reading .material gives this renderer its own material instance, so the changes
            // don't reach other sprites that share the material.
            this._material = this._spriteRenderer.material;
            // Red with zero alpha, so there is no flash at start and Update writes nothing.
            this._addColor = new Color(1, 0, 0, 0);
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Alpha1))
            {
                this.SetAddColor(Color.white);
            }
            if (Input.GetKeyUp(KeyCode.Alpha2))
            {
                this.SetAddColor(new Color(0.5f, 0, 1, 1));
            }
            if (Input.GetKeyUp(KeyCode.Alpha3))
            {
                this.SetAddColor(Color.green);
            }

            if (Input.GetKeyUp(KeyCode.Q))
            {
                this.SetColor(Color.white);
            }
            if (Input.GetKeyUp(KeyCode.W))
            {
                this.SetColor(Color.black);
            }

            if (this._addColor.a > 0f)
            {
                // At a fade speed of 6 per second, alpha 1 reaches 0 in about 1/6 s. Once it hits
                // 0, the branch stops running.
                this._addColor.a = Mathf.Clamp01(this._addColor.a - (this._fadeSpeed * Time.deltaTime));
                this._material.SetColor("_AddColor", this._addColor);
            }
        }

        private void SetAddColor(Color color)
        {
            this._addColor = color;
            this._material.SetColor("_AddColor", this._addColor);
        }

        private void SetColor(Color color)
        {
            this._material.SetColor("_Color", color);
        }
    }
}   // namespace Mortal.Core
