/*
 * Resets the Hoy view so it hides its agenda and counts as not started, then calls its view-change
 * handler.
 */
using TallaRen.GUI;
using UnityEngine;

namespace TallaRen.GUI
{
public class BotonHoy : MonoBehaviour {
	public void RestartVistaHoy()
  {
    (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy).ShowAgenda = false;
    (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy).Iniciado = false;
    (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy).OnCambioVista();
  }
}
}
