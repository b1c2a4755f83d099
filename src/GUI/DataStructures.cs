/*
 * Read-only holders built by their constructors: one pairs an integer ID with a date string, the
 * other pairs a Subtarea with the GUIDiaCalendar day it belongs to.
 */
using UnityEngine;
using UnityEngine.UI;
using TallaRen.GUI;

namespace TallaRen.GUI {
	public class AgendaEliminada {
		public AgendaEliminada(int id, string fecha){
			_id = id; _fecha = fecha;
		}

		int _id;
		string _fecha = "";

		public string Fecha{ get => _fecha; }
		public int ID{ get => _id; }
	}

	public class SubtareaDia{
        public SubtareaDia(Subtarea subtarea, GUIDiaCalendar dia){
            _subtarea = subtarea;
            _dia = dia;  
        }

        Subtarea _subtarea;
        GUIDiaCalendar _dia;
        public Subtarea Subtarea{ get => _subtarea;}
        public GUIDiaCalendar Dia{ get => _dia;}
    }
}
