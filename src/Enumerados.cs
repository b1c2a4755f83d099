//! TallaRen namespace.
namespace TallaRen
{
    /// <summary>
    /// Vistas de la pantalla principal. Cada valor es el índice de su VistaController en el array
    /// _vistas de GUIManager; None (0) es el valor inicial y Empty indica que el historial está
    /// vacío, así que no tienen vista propia.
    /// </summary>
    public enum Vista
    {
        None = 0,
        Carga = 1,
        MenuGenerico = 2,
        Hoy = 3,
        HoyTEA = 4,
        Usuario = 5,
        ListaUsuarios = 6,
        Grupos = 7,
        Tablon = 8,
        CrearAgenda = 9,
        HistorialAgenda = 10,
        FavoritosAgenda = 11,
        CompartidosAgenda = 12,
        CrearCalendario = 13,
        HistorialCalendario = 14,
        FavoritosCalendario = 15,
        HistorialTareas = 16,
        FavoritosTareas = 17,
        CompartidosTarea = 18,
        Subtareas = 19,
        SubtareasHoy = 20,
        SubtareasHoyTEA = 21,
        CrearRecompensa = 22,
        HistorialRecompensas = 23,
        FavoritosRecompensa = 24,
        Historias = 25,
        Tutoriales = 26,
        VistaEscanear = 27,
        Cronometro = 28,
        AR = 29,
        Informacion = 30,
        AsignacionRecompensas = 31,
        Empty = 32,
    }

    /// <summary>
    /// Pantallas del GUI. Cada valor es el índice de su PantallaController en el array _pantallas
    /// de GUIManager; Vistas es otro nombre de la pantalla principal.
    /// </summary>
    public enum Pantalla
    {
        Carga = 0,
        Login = 1,
        Principal = 2,
        Vistas = 2,
        Registro = 3,
        Warning = 4,
        SeleccionPictograma = 10,
    }

    /// <summary>
    /// Verbo HTTP de un formulario del API Flask; None es el de los formularios CGI.
    /// </summary>
    public enum Method
    {
        None,
        Get,
        Post,
    }

    /// <summary>
    /// Tipos de usuario sin tutor (Usuario._TipoUsuario: 0-vacio, 1-tutor, 2-admin, 3-familiar,
    /// 4-tea).
    /// </summary>
    public enum Tipo_Usuario
    {
        UsuarioSimple = 3,
        Alumno = 4,
    }

    /// <summary>
    /// Índices de pantalla como enteros, para GUIManager.GetPantallaController(int).
    /// </summary>
    public static class PANTALLAS
    {
        public const int LOGIN = (int)Pantalla.Login;
        public const int PRINCIPAL = (int)Pantalla.Principal;
    }
}

namespace TallaRen.GUI
{
    /// <summary>
    /// Elementos de la barra inferior; los diez primeros (0..9) son los que muestra
    /// BarraInferior.Mostrar y None (10) marca el final.
    /// </summary>
    public enum BarraIndex
    {
        Volver = 0,
        Pictograma = 1,
        Nombre = 2,
        Cancelar = 3,
        Confirmar = 4,
        Favorito = 5,
        AsignarUsuario = 6,
        CrearGrupo = 7,
        Compartido = 8,
        Refresco = 9,
        None = 10,
    }

    /// <summary>
    /// Lista que muestra una vista de lista: historial, favoritos o compartidos.
    /// </summary>
    public enum TipoLista
    {
        Historial,
        Favoritos,
        Compartidos,
    }

    /// <summary>
    /// Elemento que edita la ventana EditarTarea.
    /// </summary>
    public enum TipoVentana
    {
        EditarTarea,
        EditarSubtarea,
    }

    /// <summary>
    /// Orientación de pantalla; None fuerza el próximo cambio.
    /// </summary>
    public enum Orientation
    {
        None,
        Landscape,
        Portrait,
    }

    /// <summary>
    /// Índice de la pantalla principal como entero (igual que PANTALLAS.PRINCIPAL).
    /// </summary>
    public static class PantallaID
    {
        public const int Principal = (int)Pantalla.Principal;
    }
}
