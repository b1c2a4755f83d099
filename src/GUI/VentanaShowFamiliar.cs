/*
 * Shows one relative's full name, email and relationship in labels. When a decoder is assigned it
 * also renders the stored photo.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class VentanaShowFamiliar : MonoBehaviour
    {
        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private UILabel _email;
        [SerializeField]
        private UILabel _parentesco;
        [SerializeField]
        private ImageDecoder _decoder;

        public void Show(Usuario familiar)
        {
            // Full name is the given name and surnames joined by a single space.
            _nombre.text = familiar._Nombre + " " + familiar._Apellidos;
            _email.text = familiar._Email;
            _parentesco.text = familiar._Parentesco;
            // Activated before decoding so the decoder component runs while active; an empty photo
            // clears the previous relative's image.
            gameObject.SetActive(true);
            // With no decoder assigned, both branches are skipped and only the labels change.
            if(_decoder != null && !string.IsNullOrEmpty(familiar._Foto))
            {
                _decoder.RenderImage(familiar._Foto);
            }
            else if(_decoder != null)
            {
                _decoder._Imagen.mainTexture = null;
            }
            Manager<GUIManager>.Log("PARENTESCO = " + _parentesco.text);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
