/*
 * Each frame stacks the categories in a column: every one after the first moves directly under the
 * previous one, shifted down by that one's YSize while keeping its x and z.
 */
using UnityEngine;

namespace TallaRen.GUI
{
	public class TablaCategorias : MonoBehaviour
    {
		#region  INSPECTOR
        [SerializeField]
        private Categoria[] _categorias;
		#endregion
		
		#region PROPERTIES
        public float YOffset
        {
            get
            {
                return _yOffset;
            }
        }
		#endregion

        void Start()
        {

        }

        void Update()
        {
            for (int i = 1; i < _categorias.Length; i++)
            {
                Vector3 position = _categorias[i - 1].transform.localPosition;

                // Example: a previous entry at y 0 with YSize 40 puts this one at y -40.
                _categorias[i].transform.localPosition = new Vector3(position.x, position.y - _categorias[i - 1].YSize, position.z);
            }
        }

		#region ATRIBUTES
        float _yOffset = 5;
		#endregion
	}
}
