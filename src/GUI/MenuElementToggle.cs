using UnityEngine;

namespace TallaRen.GUI
{
	/// <summary>
	/// Switches only when the destination is not already shown, so pressing it again does nothing.
	/// </summary>
	public class MenuElementToggle : MenuElement
	{
    #region EVENTOS
    /// <summary>
    /// Evento que se lanza al cambiar de vista.
    /// </summary>
    public override void CambioVista()
    {
      if (Manager<GUIManager>.Instance.VistaActual != _vistaDestino)
      {
        base.CambioVista();
      }
    }
    #endregion
  }
}
