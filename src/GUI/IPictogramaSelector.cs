namespace TallaRen.GUI
{
	/// <summary>
	/// Elemento cuya tarea (nombre, horas y pictograma) se puede editar desde las ventanas de
	/// edición y de selección de imagen.
	/// </summary>
	public interface IPictogramaSelector
	{
		/// <summary>
		/// Url del pictograma elegido.
		/// </summary>
		string _UrlPictograma { get; set; }

		/// <summary>
		/// Textura del pictograma; su padre es el objeto que recibe la nueva imagen.
		/// </summary>
		UITexture Pictograma { get; set; }

		UILabel _Nombre { get; set; }

		UILabel _HoraInicio { get; set; }

		UILabel _HoraFin { get; set; }

		Tarea _Tarea { get; set; }

		/// <summary>
		/// Copia los valores de las etiquetas y el pictograma a la tarea.
		/// </summary>
		void ModifyTarea(bool editada = false);

		/// <summary>
		/// Abre el editor de subtareas de la tarea.
		/// </summary>
		void ShowSubtareas();

		/// <summary>
		/// Elige una foto del dispositivo para el pictograma.
		/// </summary>
		void SelectImage();
	}
}
