// The scene the Unity player would load: the objects that carry the app's scripts and the values of
// their serialized fields, given as tables (objects, references, values, forms); one generic pass then
// gives every still-empty widget field a child object of its own. Shared by the console and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TallaRen.GUI;
using UnityEngine;

namespace TallaRen.Host
{
    /// <summary>
    /// Builds the app's scene in memory from the tables below and then lets a host drive it.
    /// Construir, run through Cargar, creates every listed object under a few roots kept in
    /// _raices. It then wires slots, references and values, fills every serialized field that is
    /// still empty, and configures the forms. Tocar, Escribir and Mostrar act on that tree by path,
    /// and Buscar and RutaDe convert between paths and objects. Nothing can be found before Cargar
    /// has run, because only Construir fills _raices; _campos keeps its reflection cache across
    /// loads.
    /// </summary>
    public static class Escena
    {
        #region Tablas
        /// <summary>
        /// Each prefix ends in a slash so table names append straight onto it: VISTAS + "Hoy" gives
        /// "UIRoot/Pantallas/Principal/Vistas/Hoy", and MENU + "Hoy" gives
        /// "UIRoot/Pantallas/Principal/MenuLateral/Hoy". Crear and Buscar trim slashes at both
        /// ends, so PREFABS alone names the root object "Prefabs".
        /// </summary>
        const string UI = "UIRoot", PANTALLAS = UI + "/Pantallas/", VISTAS = PANTALLAS + "Principal/Vistas/", DIALOGOS = UI + "/Dialogos/", MENU = PANTALLAS + "Principal/MenuLateral/", PREFABS = "Prefabs/";

        /// <summary>Screens: slot (Pantalla) and the components of the object PANTALLAS + name.</summary>
        static readonly (Pantalla pantalla, Type[] tipos)[] Pantallas =
        {
            ( Pantalla.Carga, T( typeof( PantallaController ) ) ),
            ( Pantalla.Login, T( typeof( PantallaLogin ), typeof( NGUIForm ) ) ),
            ( Pantalla.Principal, T( typeof( PrincipalController ) ) ),
            ( Pantalla.Registro, T( typeof( PantallaController ), typeof( PantallaRegistro ), typeof( NGUIForm ), typeof( CheckFields ) ) ),
            ( Pantalla.Warning, T( typeof( PantallaWarning ) ) ),
            ( Pantalla.SeleccionPictograma, T( typeof( PantallaSeleccionPic ) ) ),
        };

        /// <summary>Views: slot (Vista) and the components of the object VISTAS + name.</summary>
        static readonly (Vista vista, Type[] tipos)[] Vistas =
        {
            ( Vista.Carga, T( typeof( VistaCarga ) ) ),
            ( Vista.MenuGenerico, T( typeof( VistaController ) ) ),
            ( Vista.Hoy, T( typeof( VistaHoy ), typeof( CheckOrientation ) ) ),
            ( Vista.HoyTEA, T( typeof( VistaHoyTEA ), typeof( NGUIForm ), typeof( CheckOrientation ) ) ),
            ( Vista.Usuario, T( typeof( VistaUsuario ), typeof( NGUIForm ) ) ),
            ( Vista.ListaUsuarios, T( typeof( VistaListaUsuarios ), typeof( NGUIForm ) ) ),
            ( Vista.Grupos, T( typeof( VistaGrupos ), typeof( NGUIForm ) ) ),
            ( Vista.Tablon, T( typeof( VistaController ) ) ),
            ( Vista.CrearAgenda, T( typeof( VistaAgenda ), typeof( CheckOrientation ) ) ),
            ( Vista.HistorialAgenda, T( typeof( VistaListaAgenda ) ) ),
            ( Vista.FavoritosAgenda, T( typeof( VistaListaAgenda ) ) ),
            ( Vista.CompartidosAgenda, T( typeof( VistaListaAgenda ) ) ),
            ( Vista.CrearCalendario, T( typeof( VistaCalendario ), typeof( NGUIForm ) ) ),
            ( Vista.HistorialCalendario, T( typeof( VistaListaCalendario ) ) ),
            ( Vista.FavoritosCalendario, T( typeof( VistaListaCalendario ) ) ),
            ( Vista.HistorialTareas, T( typeof( VistaListaTarea ), typeof( NGUIForm ) ) ),
            ( Vista.FavoritosTareas, T( typeof( VistaListaTarea ), typeof( NGUIForm ) ) ),
            ( Vista.CompartidosTarea, T( typeof( VistaListaTarea ), typeof( NGUIForm ) ) ),
            ( Vista.Subtareas, T( typeof( VistaSubtarea ), typeof( CheckOrientation ) ) ),
            ( Vista.SubtareasHoy, T( typeof( VistaSubtareasHoy ), typeof( CheckOrientation ) ) ),
            ( Vista.SubtareasHoyTEA, T( typeof( VistaSubtareasHoy ), typeof( CheckOrientation ) ) ),
            ( Vista.CrearRecompensa, T( typeof( VistaRecompensa ), typeof( NGUIForm ) ) ),
            ( Vista.HistorialRecompensas, T( typeof( VistaListaRecompensa ) ) ),
            ( Vista.FavoritosRecompensa, T( typeof( VistaListaRecompensa ) ) ),
            ( Vista.Historias, T( typeof( VistaListaTutoriales ), typeof( NGUIForm ) ) ),
            ( Vista.Tutoriales, T( typeof( VistaListaTutoriales ), typeof( NGUIForm ) ) ),
            ( Vista.VistaEscanear, T( typeof( VistaEscanear ) ) ),
            ( Vista.Cronometro, T( typeof( VistaCronometro ) ) ),
            ( Vista.AR, T( typeof( VistaAR ) ) ),
            ( Vista.Informacion, T( typeof( VistaInformacion ) ) ),
            ( Vista.AsignacionRecompensas, T( typeof( VistaController ), typeof( VistaAsignacionRecompensas ) ) ),
        };

        /// <summary>Dialogs and windows: GUIManager field and the components of DIALOGOS + field name.</summary>
        static readonly (string campo, Type[] tipos)[] Dialogos =
        {
            ( "_errorConexion", T( typeof( ErrorConexion ) ) ), ( "_errorGenerico", T( typeof( ErrorGenerico ) ) ),
            ( "_timePicker", T( typeof( TimePicker ) ) ), ( "_cancelMessage", T( typeof( DescartarCambios ) ) ),
            ( "_createGroup", T( typeof( CreateGroup ) ) ), ( "_selectAgenda", T( typeof( SelectAgenda ) ) ),
            ( "_asignarCalendario", T( typeof( AsignarCalendario ) ) ), ( "_selectRecompensa", T( typeof( SelectRecompensa ) ) ),
            ( "_editRecompensa", T( typeof( EditRecompensa ) ) ), ( "_concederRecompensa", T( typeof( ConcederRecompensa ) ) ),
            ( "_deleteAgendaTutorial", T( typeof( EliminarAgendaTutorial ) ) ), ( "_recompensasDisponibles", T( typeof( RecompensasDisponibles ) ) ),
            ( "_agendaToTutorial", T( typeof( AddAgendaTutorial ) ) ), ( "_recompensaConcedida", T( typeof( RecompensaConseguida ), typeof( ImageDecoder ) ) ),
            ( "_backMessage", T( typeof( DescartarCambios ) ) ), ( "_lateralMessage", T( typeof( DescartarCambios ) ) ),
            ( "_addFamiliar", T( typeof( AddFamiliar ), typeof( NGUIForm ) ) ), ( "_addAlumno", T( typeof( AddFamiliar ), typeof( NGUIForm ) ) ),
            ( "_addParentesco", T( typeof( AddParentesco ), typeof( NGUIForm ) ) ), ( "_userAsignado", T( typeof( UserAsignado ) ) ),
            ( "_familiarAsignado", T( typeof( UserAsignado ) ) ), ( "_aceptarAgendaTutorial", T( typeof( AceptarAgendaTutorial ) ) ),
            ( "_recuperarPass", T( typeof( NGUIForm ) ) ), ( "_solicitudPass", T( typeof( UserAsignado ) ) ),
            ( "_cerrarSesion", T( typeof( DescartarCambios ) ) ), ( "_confirmarAgenda", T( typeof( DescartarCambios ) ) ),
            ( "_confirmarCalendarioSinUsuario", T( typeof( DescartarCambios ) ) ), ( "_mensajeConfirmacion", T( typeof( MensajeConfirmacion ) ) ),
            ( "_mensajeNoResultPictograma", T( typeof( MensajeNoResultPictograma ) ) ), ( "_editTarea", T( typeof( EditarTarea ) ) ),
            ( "_editSubtarea", T( typeof( EditarTarea ) ) ), ( "_selectTarea", T( typeof( SelectTarea ) ) ),
            ( "_selectCreacion", T( typeof( SelectCreacion ) ) ), ( "_ventanaComunidades", T( typeof( SelectComunity ) ) ),
            ( "_ventanaComunidadesPortrait", T( typeof( SelectComunity ) ) ), ( "_ventanaShowFamiliar", T( typeof( VentanaShowFamiliar ) ) ),
            ( "_ventanaSelectEdicion", T( typeof( VentanaSeleccionEdicion ) ) ), ( "_ventanaPreferencias", T( typeof( VentanaPreferencias ) ) ),
            ( "_ventanaSelectImagen", T( typeof( VentanaSeleccionEdicion ) ) ), ( "_ventanaCompartirAgenda", T( typeof( CompartirAgenda ) ) ),
            ( "_ventanaAgendasCompartidas", T( typeof( AgendasDisponibles ) ) ), ( "_ventanaAgendasHoy", T( typeof( AgendasHoy ) ) ),
            ( "_ventanaBadVersion", T() ), ( "_aceptarAgenda", T( typeof( AceptarAgendaCompartida ) ) ),
            ( "_botonEscaneado", T( typeof( MenuElement ) ) ),
        };

        /// <summary>Side-menu entries: one MenuElement (MENU + name) per destination view.</summary>
        static readonly Vista[] Menu =
        {
            Vista.Hoy, Vista.Usuario, Vista.ListaUsuarios, Vista.Grupos, Vista.CrearAgenda, Vista.HistorialAgenda, Vista.FavoritosAgenda,
            Vista.CompartidosAgenda, Vista.CrearCalendario, Vista.HistorialCalendario, Vista.FavoritosCalendario, Vista.HistorialTareas,
            Vista.FavoritosTareas, Vista.CompartidosTarea, Vista.CrearRecompensa, Vista.HistorialRecompensas, Vista.FavoritosRecompensa,
            Vista.Historias, Vista.Tutoriales, Vista.VistaEscanear, Vista.Cronometro, Vista.Informacion, Vista.AR,
        };

        /// <summary>Registration inputs (children of the Registro screen, named as the request parameters, in
        /// the order they are sent), the check each must pass, and whether it is a popup.</summary>
        static readonly (string nombre, string formato, string[] opciones)[] Registro =
        {
            ( "tipo_usuario", ".+", new[] { "Tutor educador", "Tutor familiar", "Familiar", "Usuario" } ),
            ( "nombre", ".+", null ), ( "apellidos", ".+", null ), ( "email", @"^[^@\s]+@[^@\s]+\.[^@\s]+$", null ),
            ( "password", "^.{4,}$", null ), ( "direccion", ".*", null ), ( "codigo_postal", "^[0-9]{5}$", null ),
            ( "ciudad", ".+", null ), ( "username", ".+", null ),
        };

        /// <summary>Other objects: path, active, components (prefabs live under the inactive root Prefabs).</summary>
        static readonly (string ruta, bool activo, Type[] tipos)[] Objetos =
        {
            ( "Managers/GUIManager", true, T( typeof( GUIManager ) ) ),
            ( "Managers/NetworkManager", true, T( typeof( NetworkManager ) ) ),
            ( "Managers/SesionManager", true, T( typeof( SesionManager ), typeof( NGUIForm ) ) ),
            ( "Managers/ParserManager", true, T( typeof( ParserManager ) ) ),
            ( UI, true, T( typeof( UIPanel ) ) ),
            ( PANTALLAS + "Login/FastLogin", true, T( typeof( FastLogin ) ) ),
            ( PANTALLAS + "Principal/Buscador", true, T( typeof( Buscador ) ) ),
            ( PANTALLAS + "Principal/Buscador/texto", true, T( typeof( UIInput ) ) ), ( PANTALLAS + "Principal/Buscador/texto/label", true, T( typeof( UILabel ) ) ),
            ( PANTALLAS + "Carga/Version", true, T( typeof( UILabel ), typeof( VersionLabel ) ) ),
            ( PANTALLAS + "Principal/BarraInferior", true, T( typeof( MenuElement ), typeof( BarraInferior ) ) ),
            ( PANTALLAS + "Principal/BarraInferior/_nombre", true, T( typeof( UILabel ), typeof( UIInput ), typeof( BoxCollider ) ) ),
            ( PANTALLAS + "Principal/BarraInferior/_pictograma", true, T( typeof( UISprite ), typeof( BoxCollider ), typeof( SelectPicto ) ) ),
            ( PANTALLAS + "Principal/BarraInferior/_pictograma/imagen", true, T( typeof( UITexture ), typeof( ImageDecoder ) ) ),
            ( PANTALLAS + "SeleccionPictograma/_confirmarLand", true, T( typeof( UIButton ), typeof( MenuElement ) ) ), ( PANTALLAS + "SeleccionPictograma/_confirmarPort", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( PANTALLAS + "SeleccionPictograma/_cancelarLand", true, T( typeof( UIButton ), typeof( MenuElement ) ) ), ( PANTALLAS + "SeleccionPictograma/_cancelarPort", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( VISTAS + "SubtareasHoy/_buttonEditarLand", true, T( typeof( UISprite ), typeof( UIButton ), typeof( ButtonEditarAgenda ) ) ),
            ( VISTAS + "SubtareasHoy/_buttonEditarPort", true, T( typeof( UISprite ), typeof( UIButton ), typeof( ButtonEditarAgenda ) ) ),
            ( VISTAS + "CrearCalendario/_editar", true, T( typeof( UIButton ) ) ),
            ( VISTAS + "CrearCalendario/_editar/boton", true, T( typeof( UISprite ), typeof( UIButton ), typeof( ButtonEditarAgenda ) ) ),
            ( VISTAS + "CrearCalendario/_editar/boton/label", true, T( typeof( UILabel ) ) ),
            ( VISTAS + "Usuario/_calendario", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( VISTAS + "Usuario/_foto", true, T( typeof( UITexture ), typeof( ImageDecoder ), typeof( UIButton ) ) ),
            ( VISTAS + "VistaEscanear/Camara", true, T( typeof( UITexture ), typeof( WebCamToTexture ), typeof( NGUIForm ) ) ),
            ( "Main Camera", true, T( typeof( Camera ) ) ),
            ( VISTAS + "AR/Matcher", true, T( typeof( Matcher ) ) ), ( VISTAS + "AR/Scanner", true, T( typeof( Scanner ) ) ),
            ( DIALOGOS + "recuperarPass/email", true, T( typeof( UIInput ) ) ),
            ( PANTALLAS + "Login/Registrarse", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( PANTALLAS + "Registro/Volver", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( PANTALLAS + "Warning/Continuar", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( PREFABS, false, T() ),
            ( PREFABS + "Tarea", true, T( typeof( UISprite ), typeof( UIButton ), typeof( BoxCollider ), typeof( ImageDecoder ), typeof( NGUIForm ), typeof( UIDragScrollView ), typeof( GUITarea ) ) ),
            ( PREFABS + "Subtarea", true, T( typeof( UISprite ), typeof( UIButton ), typeof( BoxCollider ), typeof( ImageDecoder ), typeof( GUISubtarea ), typeof( UIPanel ), typeof( UIDragScrollView ), typeof( UIDragDropItemNew ) ) ),
            ( PREFABS + "Tarea/Pictograma", true, T( typeof( UISprite ) ) ), ( PREFABS + "Tarea/Pictograma/Imagen", true, T( typeof( UITexture ) ) ),
            ( PREFABS + "Tarea/Pictograma/url", true, T( typeof( UILabel ) ) ), ( PREFABS + "Subtarea/Pictograma", true, T( typeof( UISprite ) ) ),
            ( PREFABS + "Subtarea/Pictograma/Imagen", true, T( typeof( UITexture ) ) ), ( PREFABS + "Subtarea/Pictograma/url", true, T( typeof( UILabel ) ) ),
            ( PREFABS + "TareaHoyTEA", true, T( typeof( UISprite ), typeof( UIButton ), typeof( BoxCollider ), typeof( ImageDecoder ), typeof( UIDragScrollView ), typeof( GUITarea ) ) ),
            ( PREFABS + "TareaHoyTEA/Pictograma", true, T( typeof( UISprite ) ) ), ( PREFABS + "TareaHoyTEA/Pictograma/Imagen", true, T( typeof( UITexture ) ) ),
            ( PANTALLAS + "Principal/BarraInferior/_pictograma/url", true, T( typeof( UILabel ) ) ),
            ( DIALOGOS + "editTarea/Pictograma", true, T( typeof( UISprite ), typeof( ImageDecoder ) ) ), ( DIALOGOS + "editTarea/Pictograma/url", true, T( typeof( UILabel ) ) ),
            ( DIALOGOS + "editTarea/Pictograma/Imagen", true, T( typeof( UITexture ), typeof( ImageDecoder ) ) ),
            ( DIALOGOS + "editTarea/horaInicio", true, T( typeof( UIInput ) ) ), ( DIALOGOS + "editTarea/horaFin", true, T( typeof( UIInput ) ) ),
            ( DIALOGOS + "editTarea/minutoInicio", true, T( typeof( UIInput ) ) ), ( DIALOGOS + "editTarea/minutoFin", true, T( typeof( UIInput ) ) ),
            ( DIALOGOS + "editSubtarea/Pictograma", true, T( typeof( UISprite ), typeof( ImageDecoder ) ) ), ( DIALOGOS + "editSubtarea/Pictograma/url", true, T( typeof( UILabel ) ) ),
            ( DIALOGOS + "editSubtarea/Pictograma/Imagen", true, T( typeof( UITexture ), typeof( ImageDecoder ) ) ),
            ( PREFABS + "Usuario", true, T( typeof( UISprite ), typeof( UIButton ), typeof( BoxCollider ), typeof( UIDragScrollView ), typeof( ImageDecoder ), typeof( UIUsuario ) ) ),
            ( PREFABS + "Grupo", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( MenuElement ), typeof( GUIGrupo ) ) ),
            ( PREFABS + "AgendaHoy", true, T( typeof( UIDragScrollView ) ) ),
            ( PREFABS + "Agenda/_ojo", true, T( typeof( UISprite ), typeof( MenuElement ) ) ), ( PREFABS + "AgendaTutorial/_ojo", true, T( typeof( UISprite ), typeof( MenuElement ) ) ),
            ( VISTAS + "Hoy/_buttonEditarLand", true, T( typeof( ButtonEditarAgenda ) ) ), ( VISTAS + "Hoy/_buttonEditarPort", true, T( typeof( ButtonEditarAgenda ) ) ),
            ( VISTAS + "Usuario/_hoy", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( VISTAS + "Hoy/Restart", true, T( typeof( UIButton ), typeof( Restart ) ) ), ( VISTAS + "Hoy/_sinTareas", true, T( typeof( UILabel ) ) ),
            ( VISTAS + "Cronometro/_minutosLand", true, T( typeof( UILabel ) ) ), ( VISTAS + "Cronometro/_segundosLand", true, T( typeof( UILabel ) ) ),
            ( VISTAS + "Cronometro/_minutosPort", true, T( typeof( UILabel ) ) ), ( VISTAS + "Cronometro/_segundosPort", true, T( typeof( UILabel ) ) ),
            ( VISTAS + "HoyTEA/_sinTareasLand", true, T( typeof( UILabel ) ) ), ( VISTAS + "HoyTEA/_sinTareasPort", true, T( typeof( UILabel ) ) ),
            ( PREFABS + "Agenda", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( ImageDecoder ), typeof( GUIAgenda ) ) ),
            ( PREFABS + "AgendaTutorial", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( ImageDecoder ), typeof( GUIAgendaTutorial ) ) ),
            ( PREFABS + "AgendaHistoria", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( ImageDecoder ), typeof( GUIAgendaTutorial ), typeof( GUIAgenda ) ) ),
            ( PREFABS + "AgendaHoy", true, T( typeof( UISprite ), typeof( UIButton ), typeof( ImageDecoder ), typeof( GUIAgendaHoy ) ) ),
            ( PREFABS + "AgendaCompartida", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( ImageDecoder ), typeof( GUIAgendaCompartida ) ) ),
            ( PREFABS + "Calendario", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( GUICalendario ) ) ),
            ( PREFABS + "Recompensa", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( ImageDecoder ), typeof( GUIRecompensa ) ) ),
            ( PREFABS + "RecompensaUsuario", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( ImageDecoder ), typeof( GUIRecompensaUsuario ) ) ),
            ( PREFABS + "Usuario/_medalla2", true, T( typeof( UISprite ) ) ),
            ( DIALOGOS + "selectRecompensa/Crear", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( DIALOGOS + "selectRecompensa/Historial", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( DIALOGOS + "selectRecompensa/Favoritos", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( VISTAS + "CrearRecompensa/Pictograma", true, T( typeof( UISprite ) ) ), ( VISTAS + "CrearRecompensa/Pictograma/url", true, T( typeof( UILabel ) ) ),
            ( VISTAS + "CrearRecompensa/Pictograma/Imagen", true, T( typeof( UITexture ), typeof( ImageDecoder ) ) ),
            ( VISTAS + "CrearRecompensa/_selectPictograma", true, T( typeof( UIButton ), typeof( MenuElement ) ) ), ( VISTAS + "CrearRecompensa/_favorito", true, T( typeof( UISprite ) ) ),
            ( PREFABS + "Dia", true, T( typeof( UISprite ), typeof( UIButton ), typeof( BoxCollider ), typeof( ImageDecoder ), typeof( MenuElement ), typeof( GUIDiaCalendar ) ) ),
            ( PREFABS + "Dia/numero", true, T( typeof( UILabel ) ) ),
            ( PREFABS + "Dia/+", true, T( typeof( UILabel ) ) ),
            ( PREFABS + "Calendario/_ojo", true, T( typeof( UISprite ), typeof( UIButton ), typeof( MenuElement ) ) ),
            ( DIALOGOS + "selectAgenda/CrearAgenda", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( DIALOGOS + "selectAgenda/HistorialAgenda", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( DIALOGOS + "selectAgenda/FavoritosAgenda", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( DIALOGOS + "selectAgenda/CompartidosAgenda", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( PREFABS + "Pictograma", true, T( typeof( UISprite ), typeof( UIButton ), typeof( UIDragScrollView ), typeof( ImageDecoder ), typeof( GUIPictograma ) ) ),
            ( PREFABS + "Pictograma/url", true, T( typeof( UILabel ) ) ),
            ( PREFABS + "Pictograma/numero", true, T( typeof( UILabel ) ) ),
            ( PREFABS + "Pictograma/Pictograma", true, T( typeof( UITexture ), typeof( ImageDecoder ) ) ),
            ( DIALOGOS + "selectCreacion/_menuElement", true, T( typeof( UIButton ), typeof( MenuElement ) ) ),
            ( PREFABS + "PanelPictogramas", true, T( typeof( UIPanel ), typeof( UIScrollView ), typeof( MenuElement ) ) ),
        };

        /// <summary>References: "Type.field" (every object with that component) or "path|Type.field", and the
        /// path(s) of the objects it names (comma separated for arrays and lists; missing ones are created).</summary>
        static readonly (string destino, string objetivo)[] Referencias =
        {
            ( "GUIManager._uIRoot", UI ),
            ( "PrincipalController._menuLateral", PANTALLAS + "Principal/MenuLateral" ),
            ( "FastLogin.emailInput", PANTALLAS + "Login/_email" ), ( "FastLogin.passInput", PANTALLAS + "Login/_password" ),
            ( "FastLogin._loginController", PANTALLAS + "Login" ),
            ( "CheckFields._checkBoxLand", PANTALLAS + "Registro/_checkBoxLand" ), ( "CheckFields._checkBoxPort", PANTALLAS + "Registro/_checkBoxPort" ),
            ( "PantallaWarning._confirm", PANTALLAS + "Warning/Continuar" ),
            ( "VistaEscanear.WebCamToTextureObjec", VISTAS + "VistaEscanear/Camara" ),
            ( "WebCamToTexture.target", VISTAS + "VistaEscanear/Camara" ),
            ( "VistaAR._background", UI + "/Fondo," + PANTALLAS + "Principal/Fondo" ),
            ( "SelectPicto._barraInferior", PANTALLAS + "Principal/BarraInferior" ), ( VISTAS + "Usuario/_foto|ImageDecoder._imagen", VISTAS + "Usuario/_foto" ),
            ( VISTAS + "Hoy|ButtonEditarAgenda._vistaEditar", VISTAS + "Hoy" ),
            ( "VistaHoyTEA._iconoTarea", PREFABS + "TareaHoyTEA" ), ( "VistaHoy._iconoTarea", PREFABS + "Tarea" ), ( "VistaAgenda._iconoTarea", PREFABS + "Tarea" ),
            ( "VistaListaTarea._tareaListaLand", PREFABS + "Tarea" ), ( "VistaListaTarea._tareaListaPort", PREFABS + "Tarea" ),
            ( "VistaSubtarea._iconoTarea", PREFABS + "Subtarea" ), ( "VistaSubtareasHoy._iconoSubtarea", PREFABS + "Subtarea" ),
            ( PREFABS + "Pictograma|ImageDecoder._imagen", PREFABS + "Pictograma/Pictograma" ),
            ( VISTAS + "SubtareasHoy|ButtonEditarAgenda._vistaEditar", VISTAS + "SubtareasHoy" ),
            ( "VistaListaUsuarios._usuarioListaLand", PREFABS + "Usuario" ), ( "VistaListaUsuarios._usuarioListaPort", PREFABS + "Usuario" ),
            ( "VistaGrupos._grupoListaLand", PREFABS + "Grupo" ), ( "VistaGrupos._grupoListaPort", PREFABS + "Grupo" ),
            ( "VistaListaTutoriales._agendaListaLand", PREFABS + "AgendaTutorial" ), ( "VistaListaTutoriales._agendaListaPort", PREFABS + "AgendaTutorial" ),
            ( VISTAS + "Historias|VistaListaTutoriales._agendaListaLand", PREFABS + "AgendaHistoria" ), ( VISTAS + "Historias|VistaListaTutoriales._agendaListaPort", PREFABS + "AgendaHistoria" ),
            ( "AddAgendaTutorial._agendaTutorialLista", PREFABS + "AgendaTutorial" ),
            ( "AgendasHoy._agendaHoyLista", PREFABS + "AgendaHoy" ), ( "AgendasDisponibles._agendaDisponibleLista", PREFABS + "AgendaCompartida" ),
            ( "RecompensasDisponibles._recompensaDisponibleLista", PREFABS + "RecompensaUsuario" ),
            ( "VistaRecompensa._iconoImagen", VISTAS + "CrearRecompensa/Pictograma" ), ( "VistaRecompensa._imagen", VISTAS + "CrearRecompensa/Pictograma/Imagen" ),
            ( VISTAS + "CrearRecompensa|ImageDecoder._imagen", VISTAS + "CrearRecompensa/Pictograma/Imagen" ),
            ( "VistaCalendario._dayPrefab", PREFABS + "Dia" ),
            ( VISTAS + "CrearCalendario/_editar/boton|ButtonEditarAgenda._vistaEditar", VISTAS + "CrearCalendario" ),
            ( VISTAS + "CrearCalendario/_editar/boton|ButtonEditarAgenda._label", VISTAS + "CrearCalendario/_editar/boton/label" ),
            ( "PantallaSeleccionPic._iconoPictograma", PREFABS + "Pictograma" ),
            ( "PantallaSeleccionPic._panelLandPrefab", PREFABS + "PanelPictogramas" ), ( "PantallaSeleccionPic._panelPortPrefab", PREFABS + "PanelPictogramas" ),
            ( PREFABS + "Subtarea|UIDragDropItemNew._transform", PREFABS + "Subtarea" ),
            ( "GUITarea._pictograma", PREFABS + "Tarea/Pictograma" ), ( "GUISubtarea._pictograma", PREFABS + "Subtarea/Pictograma" ),
            ( PREFABS + "Tarea|ImageDecoder._imagen", PREFABS + "Tarea/Pictograma/Imagen" ), ( PREFABS + "Subtarea|ImageDecoder._imagen", PREFABS + "Subtarea/Pictograma/Imagen" ),
            ( PREFABS + "TareaHoyTEA|GUITarea._pictograma", PREFABS + "TareaHoyTEA/Pictograma" ), ( PREFABS + "TareaHoyTEA|ImageDecoder._imagen", PREFABS + "TareaHoyTEA/Pictograma/Imagen" ),
            ( DIALOGOS + "editTarea|EditarTarea._horaInicio", DIALOGOS + "editTarea/horaInicio/_horaInicio" ), ( DIALOGOS + "editTarea|EditarTarea._horaFin", DIALOGOS + "editTarea/horaFin/_horaFin" ),
            ( DIALOGOS + "editTarea|EditarTarea._minutoInicio", DIALOGOS + "editTarea/minutoInicio/_minutoInicio" ), ( DIALOGOS + "editTarea|EditarTarea._minutoFin", DIALOGOS + "editTarea/minutoFin/_minutoFin" ),
            ( DIALOGOS + "editTarea|EditarTarea._pictograma", DIALOGOS + "editTarea/Pictograma" ), ( DIALOGOS + "editSubtarea|EditarTarea._pictograma", DIALOGOS + "editSubtarea/Pictograma" ),
            ( DIALOGOS + "editTarea|ImageDecoder._imagen", DIALOGOS + "editTarea/Pictograma/Imagen" ), ( DIALOGOS + "editSubtarea|ImageDecoder._imagen", DIALOGOS + "editSubtarea/Pictograma/Imagen" ),
            ( "VistaListaAgenda._filaLista", PREFABS + "Agenda" ), ( "VistaListaCalendario._filaLista", PREFABS + "Calendario" ),
            ( "VistaListaRecompensa._filaLista", PREFABS + "Recompensa" ),
        };

        /// <summary>Values: "Type.field" or "path|Type.field", and the value.</summary>
        static readonly (string destino, object valor)[] Valores =
        {
            ( "FastLogin.email", Ajuste( "TALLAREN_FAST_EMAIL" ) ), ( "FastLogin.password", Ajuste( "TALLAREN_FAST_PASSWORD" ) ),
            ( PANTALLAS + "Login/Registrarse|MenuElement._pantallaDestino", Pantalla.Registro ),
            ( PANTALLAS + "Registro/Volver|MenuElement._pantallaDestino", Pantalla.Login ),
            ( PREFABS + "Dia|MenuElement._vistaDestino", Vista.Hoy ), ( PREFABS + "Grupo|MenuElement._vistaDestino", Vista.CrearCalendario ),
            ( PREFABS + "Calendario/_ojo|MenuElement._vistaDestino", Vista.CrearCalendario ),
            ( VISTAS + "Usuario/_calendario|MenuElement._vistaDestino", Vista.CrearCalendario ),
            ( DIALOGOS + "selectAgenda/CrearAgenda|MenuElement._vistaDestino", Vista.CrearAgenda ),
            ( DIALOGOS + "selectAgenda/HistorialAgenda|MenuElement._vistaDestino", Vista.HistorialAgenda ),
            ( DIALOGOS + "selectAgenda/FavoritosAgenda|MenuElement._vistaDestino", Vista.FavoritosAgenda ),
            ( DIALOGOS + "selectAgenda/CompartidosAgenda|MenuElement._vistaDestino", Vista.CompartidosAgenda ),
            ( PANTALLAS + "Warning/Continuar|MenuElement._pantallaDestino", Pantalla.Login ),
            ( VISTAS + "Usuario/_hoy|MenuElement._vistaDestino", Vista.Hoy ),
            ( PREFABS + "Agenda/_ojo|MenuElement._vistaDestino", Vista.Hoy ), ( PREFABS + "AgendaTutorial/_ojo|MenuElement._vistaDestino", Vista.Hoy ),
            ( VISTAS + "Cronometro|UILabel.mText", "00" ), ( "VistaCronometro._colorInicio", Color.green ), ( "VistaCronometro._colorFin", Color.red ),
            ( VISTAS + "Hoy/_sinTareas|UILabel.mText", "No hay tareas para hoy" ), ( VISTAS + "HoyTEA|UILabel.mText", "No hay tareas para hoy" ),
            ( PANTALLAS + "Principal/BarraInferior/_pictograma|SelectPicto._isMainPictogram", true ),
            ( DIALOGOS + "botonEscaneado|MenuElement._vistaDestino", Vista.VistaEscanear ),
            ( PANTALLAS + "SeleccionPictograma|MenuElement._pantallaDestino", Pantalla.Principal ),
            ( "EditarTarea._tipoVentana", TipoVentana.EditarTarea ),
            ( DIALOGOS + "editSubtarea|EditarTarea._tipoVentana", TipoVentana.EditarSubtarea ),
            ( VISTAS + "HistorialTareas|VistaListaTarea._tipoVentanaLista", TipoLista.Historial ),
            ( VISTAS + "FavoritosTareas|VistaListaTarea._tipoVentanaLista", TipoLista.Favoritos ),
            ( VISTAS + "CompartidosTarea|VistaListaTarea._tipoVentanaLista", TipoLista.Compartidos ),
            ( VISTAS + "FavoritosAgenda|VistaListaRegistros._tipoVentanaLista", TipoLista.Favoritos ),
            ( VISTAS + "CompartidosAgenda|VistaListaRegistros._tipoVentanaLista", TipoLista.Compartidos ),
            ( VISTAS + "FavoritosCalendario|VistaListaRegistros._tipoVentanaLista", TipoLista.Favoritos ),
            ( VISTAS + "FavoritosRecompensa|VistaListaRegistros._tipoVentanaLista", TipoLista.Favoritos ),
            ( VISTAS + "CrearRecompensa/_selectPictograma|MenuElement._pantallaDestino", Pantalla.SeleccionPictograma ),
            ( VISTAS + "CrearRecompensa/_favorito|UISprite._enabled", false ), ( PREFABS + "Usuario/_medalla2|UISprite._enabled", false ),
            ( DIALOGOS + "selectRecompensa/Crear|MenuElement._vistaDestino", Vista.CrearRecompensa ),
            ( DIALOGOS + "selectRecompensa/Historial|MenuElement._vistaDestino", Vista.HistorialRecompensas ),
            ( DIALOGOS + "selectRecompensa/Favoritos|MenuElement._vistaDestino", Vista.FavoritosRecompensa ),
            ( VISTAS + "Historias|VistaListaTutoriales._tipoVentanaLista", TipoLista.Historial ),
            ( VISTAS + "Tutoriales|VistaListaTutoriales._tipoVentanaLista", TipoLista.Favoritos ),
            ( PANTALLAS + "SeleccionPictograma|MenuElement._pantallaDestino", Pantalla.Principal ),
            ( DIALOGOS + "selectCreacion/_menuElement|MenuElement._vistaDestino", Vista.CrearAgenda ),
            ( PREFABS + "Subtarea|UIDragDropItem.restriction", UIDragDropItem.Restriction.PressAndHold ),
            ( "PantallaSeleccionPic._url", "find_pic" ), ( "PantallaSeleccionPic._names", new List<string> { "texto" } ),
            ( "PantallaSeleccionPic._fields", new List<string> { "" } ),
        };

        /// <summary>Pictures of the scene, assets read with Resources.Load when it loads: "Type.field" (a
        /// Texture2D field, or the picture of a UITexture field, which takes the picture's size) and the asset.</summary>
        static readonly (string destino, string recurso)[] Imagenes =
        {
            ( "Matcher.fotoUITexture", "Escena/foto" ), ( "Scanner.baseTexture", "Escena/foto" ),
        };

        /// <summary>Number of elements of arrays and lists that the code indexes (negative: empty slots the
        /// code fills itself).</summary>
        static readonly (string campo, int n)[] Cuentas =
        {
            ( "VistaCalendario.colores", 7 ), ( "VistaCalendario.weekSprites", 7 ), ( "VistaCalendario.days", -37 ),
            ( "VistaCalendario.dayLabels", -37 ), ( "VistaCalendario._anadirLabels", -37 ),
            ( "GUISubtarea._spritesValidacion", 2 ), ( "GUISubtarea._coloresValidacion", 4 ),
            ( "VistaCronometro._botonesControlLand", 4 ), ( "VistaCronometro._botonesControlPort", 4 ),
            ( "VistaHoyTEA._landTareas", 1 ), ( "VistaHoyTEA._portTareas", 1 ), ( "VistaHoyTEA._landBackgrounds", 1 ), ( "VistaHoyTEA._portBackgrounds", 1 ),
            ( "VistaListaUsuarios._menuElements", 4 ), ( "VistaGrupos._menuElements", 2 ), ( "VistaListaTutoriales._menuElements", 2 ),
        };

        /// <summary>Components added to the child the generic pass makes for a field, besides the field's own type.</summary>
        static readonly (string campo, Type[] tipos)[] Extras =
        {
            ( "EditarTarea._nombre", T( typeof( UIInput ) ) ), ( "GUISubtarea._nombre", T( typeof( UIInput ) ) ), ( "PantallaSeleccionPic._busquedaLand", T( typeof( UIInput ) ) ), ( "PantallaSeleccionPic._busquedaPort", T( typeof( UIInput ) ) ),
            ( "AddFamiliar._email", T( typeof( UIInput ) ) ), ( "CompartirAgenda._email", T( typeof( UIInput ) ) ),
            ( "VistaRecompensa._nombreRecompensa", T( typeof( UIInput ) ) ), ( "UIUsuario._ojo", T( typeof( UIButton ), typeof( BoxCollider ) ) ),
            ( "GUIGrupo._eliminar", T( typeof( UIButton ), typeof( BoxCollider ) ) ), ( "GUIGrupo._ojo", T( typeof( UIButton ), typeof( BoxCollider ) ) ),
            ( "GUITarea._pictograma", T( typeof( UISprite ) ) ), ( "GUISubtarea._pictograma", T( typeof( UISprite ) ) ),
            ( "EditarTarea._pictograma", T( typeof( UISprite ), typeof( ImageDecoder ) ) ), ( "EditarTarea._nombre", T( typeof( UIInput ) ) ),
            ( "VistaController._buttonEditarLand", T( typeof( UISprite ), typeof( UIButton ) ) ), ( "VistaController._buttonEditarPort", T( typeof( UISprite ), typeof( UIButton ) ) ),
            ( "VistaHoyTEA._nuevaTareaLand", T( typeof( UISprite ) ) ), ( "VistaHoyTEA._nuevaTareaPort", T( typeof( UISprite ) ) ),
            ( "VistaController._buttonEditarLand", T( typeof( UISprite ), typeof( UIButton ) ) ), ( "VistaController._buttonEditarPort", T( typeof( UISprite ), typeof( UIButton ) ) ),
            ( "VistaHoyTEA._landTareas", T( typeof( BoxCollider ) ) ), ( "VistaHoyTEA._portTareas", T( typeof( BoxCollider ) ) ),
            ( "VistaHoyTEA._panelLandscape", T( typeof( UIScrollView ) ) ), ( "VistaHoyTEA._panelPortrait", T( typeof( UIScrollView ) ) ),
            ( "VistaSubtareasHoy._panelLandscape", T( typeof( UIScrollView ) ) ), ( "VistaSubtareasHoy._panelPortrait", T( typeof( UIScrollView ) ) ),
            ( "VistaSubtarea._panelLandscape", T( typeof( UIScrollView ) ) ), ( "VistaSubtarea._panelPortrait", T( typeof( UIScrollView ) ) ),
            ( "PantallaSeleccionPic._addTareaLand", T( typeof( UISprite ) ) ), ( "PantallaSeleccionPic._addTareaPort", T( typeof( UISprite ) ) ),
            ( "PantallaSeleccionPic._confirmarLand", T( typeof( UIButton ) ) ), ( "PantallaSeleccionPic._confirmarPort", T( typeof( UIButton ) ) ),
            ( "PantallaSeleccionPic._busquedaLand", T( typeof( UIInput ) ) ), ( "PantallaSeleccionPic._busquedaPort", T( typeof( UIInput ) ) ),
            ( "VistaSubtarea._nuevaTareaLand", T( typeof( UISprite ) ) ), ( "VistaSubtarea._nuevaTareaPort", T( typeof( UISprite ) ) ),
            ( "VistaSubtareasHoy._nuevaTareaLand", T( typeof( UISprite ) ) ), ( "VistaSubtareasHoy._nuevaTareaPort", T( typeof( UISprite ) ) ),
            ( "VistaCalendario._nextButton", T( typeof( UIButton ) ) ), ( "VistaCalendario._previousButton", T( typeof( UIButton ) ) ),
        };

        /// <summary>Widgets that the scene has disabled at the start: path and the widget's type.</summary>
        static readonly (string ruta, Type tipo)[] Apagados =
        {
            ( PREFABS + "Usuario/_check", typeof( UISprite ) ),
        };

        /// <summary>Popups: "Type.field", its items, and the label ("Type.field") that shows the selection.</summary>
        static readonly (string popup, string[] opciones, string etiqueta)[] Popups =
        {
            ( "VentanaPreferencias._listaImagenes", Enum.GetNames( typeof( Usuario.TipoValidacion ) ), "VentanaPreferencias._imagenes" ),
            ( "VentanaPreferencias._listaColores", Enum.GetNames( typeof( Usuario.ColorValidacion ) ), "VentanaPreferencias._colores" ),
            ( "AddParentesco._parentesco", new[] { "Padre", "Madre", "Hermano", "Hermana", "Abuelo", "Abuela", "Tutor legal", "Otro" }, null ),
        };

        /// <summary>Local x of the side pivots every screen and view lays its rows out between (1920 wide).</summary>
        static readonly (string campo, float x)[] Pivotes =
        {
            ( "Controller._leftLandPivot", -860f ), ( "Controller._leftPortPivot", -480f ), ( "Controller._rightPivot", 860f ),
        };

        /// <summary>Inputs' onChange: the input's path, and the path|Type.Method it calls.</summary>
        static readonly (string input, string destino)[] Cambios =
        {
            ( PANTALLAS + "Principal/Buscador/texto", PANTALLAS + "Principal/Buscador|Buscador.OnChange" ),
            ( PANTALLAS + "Principal/BarraInferior/_nombre", PANTALLAS + "Principal/BarraInferior|BarraInferior.NombreCambiado" ),
        };

        /// <summary>Forms: "Type" (the form on that component's object), "Type.field" (a form field, or the
        /// object a GameObject field names) or "path|…"; route, Flask or CGI, method, names, next screen or
        /// view, and the objects (paths relative to the form's object) whose values Submit sends.</summary>
        static readonly Formulario[] Formularios =
        {
            F( "PantallaLogin", "login", true, Method.Post, "email,password", Pantalla.Principal, Vista.None, "_email,_password" ),
            F( "PantallaRegistro", "registro", false, Method.Post, string.Join( ",", Registro.Select( r => r.nombre ) ) + ",entidad",
                Pantalla.Warning, Vista.None, string.Join( ",", Registro.Select( r => r.nombre ) ) + ",_entidad" ),
            F( DIALOGOS + "recuperarPass|", "recuperar_password", false, Method.Post, "email", Pantalla.Login, Vista.None, "email" ),
            F( "SesionManager", "update_foto", true, Method.Post, "email,sesion,foto" ),
            F( "VistaUsuario", "get_familiar", true, Method.Get, "email,sesion,email_usuario" ),
            F( "ImageDecoder", "upload_imagen", true, Method.Post, "imagen", Pantalla.Principal, Vista.Usuario, "." ),
            F( "VentanaPreferencias._form", "update_preferencias", false, Method.Post, "email,sesion,email_usuario,imagen_validacion,color_validacion", Pantalla.Principal, Vista.Usuario ),
            F( "VistaListaUsuarios", "get_usuarios_entidad", true, Method.Get, "email,sesion,entidad", Pantalla.Principal, Vista.ListaUsuarios ),
            F( "VistaListaUsuarios._getUsuariosFamiliar", "get_usuarios_asignados", true, Method.Get, "email,sesion", Pantalla.Principal, Vista.ListaUsuarios ),
            F( "VistaListaUsuarios._getUsuariosGrupo", "get_usuarios_grupo", true, Method.Get, "email,sesion,nombre_grupo", Pantalla.Principal, Vista.ListaUsuarios ),
            F( "VistaListaUsuarios._crearGrupoForm", "crear_grupo", true, Method.Post, "email,sesion,nombre,numero_usuarios" ),
            F( "VistaListaUsuarios._asignarGrupoForm", "asignar_grupo", true, Method.Post, "email,sesion,id_grupo,email_usuario", Pantalla.Principal, Vista.ListaUsuarios ),
            F( "VistaListaUsuarios._updateGrupoForm", "update_grupo", true, Method.Post, "email,sesion,id_grupo,email_usuario", Pantalla.Principal, Vista.Grupos ),
            F( "VistaGrupos", "get_grupos", true, Method.Get, "email,sesion", Pantalla.Principal, Vista.Grupos ),
            F( "VistaGrupos._eliminarGruposForm", "eliminar_grupos", true, Method.Post, "email,sesion,id_grupo", Pantalla.Principal, Vista.Grupos ),
            F( "AddFamiliar", "check_familiar", true, Method.Post, "email,sesion,emailUsuario" ),
            F( "AddFamiliar._formAsignarAlumno", "asignar_alumno", true, Method.Post, "email,sesion,email_alumno,entidad" ),
            F( "AddParentesco", "asignar_familiar", true, Method.Post, "email,sesion,email_familiar,parentesco" ),
            F( "VistaCalendario", "crear_calendario", true, Method.Post, "email,sesion,nombre,favorito,creador" ),
            F( "VistaCalendario._asignarAgendas", "asignar_agendas_calendario", true, Method.Post, "email,sesion,id_agenda,id_calendario,fecha" ),
            F( "VistaCalendario._getUsuarios", "get_usuarios_calendario", true, Method.Get, "email,sesion,id_calendario" ),
            F( "VistaCalendario._asignarTareasForm", "asignar_calendario_usuario", true, Method.Post, "email,sesion,creador,email_usuario,id_calendario,id_agenda,fecha" ),
            F( "VistaCalendario._asignarUsuario", "asignar_calendario", true, Method.Post, "email,sesion,email_usuario,id_calendario" ),
            F( "VistaCalendario._updateCalendario", "update_calendario", true, Method.Post, "id_calendario,nombre,favorito,email,sesion" ),
            F( "VistaCalendario._deleteCalendarioAgenda", "eliminar_agenda_calendario", true, Method.Post, "id_calendario,id_agenda,fecha,email,sesion" ),
            F( "VistaCalendario._getCalendarioMostrar", "get_dias_calendario", true, Method.Get, "email,sesion,id_calendario" ),
            F( "VistaCalendario._getCalendarioUsuario", "get_calendario_usuario", true, Method.Get, "email,sesion,email_usuario" ),
            F( "VistaCalendario._getCalendario", "get_calendario", true, Method.Get, "email,sesion,id_calendario" ),
            F( "VistaCalendario._getTareasForm", "get_tareas_agenda", true, Method.Get, "email,sesion,id_agenda" ),
            F( "VistaCalendario._getSubtareasForm", "get_subtareas", true, Method.Get, "email,sesion,id_tarea" ),
            F( "VistaCalendario._asignarTareasUsuarioForm", "asignar_subtareas_agenda_dia", true, Method.Post, "email,sesion,id_agenda,email_usuario,dia,mes,completada" ),
            F( VISTAS + "HistorialTareas|VistaListaTarea", "get_tareas_historial", true, Method.Get, "email,sesion", Pantalla.Principal, Vista.HistorialTareas ),
            F( VISTAS + "FavoritosTareas|VistaListaTarea", "get_tareas_favoritas", true, Method.Get, "email,sesion", Pantalla.Principal, Vista.FavoritosTareas ),
            F( VISTAS + "CompartidosTarea|VistaListaTarea", "get_tareas_compartidas", true, Method.Get, "email,sesion", Pantalla.Principal, Vista.CompartidosTarea ),
            F( VISTAS + "HistorialTareas|VistaListaTarea._marcarTareasForm", "marcar_tareas_favoritas", true, Method.Post, "email,sesion,id_tarea", Pantalla.Principal, Vista.HistorialTareas ),
            F( VISTAS + "FavoritosTareas|VistaListaTarea._marcarTareasForm", "marcar_tareas_favoritas", true, Method.Post, "email,sesion,id_tarea", Pantalla.Principal, Vista.FavoritosTareas ),
            F( VISTAS + "CompartidosTarea|VistaListaTarea._marcarTareasForm", "marcar_tareas_favoritas", true, Method.Post, "email,sesion,id_tarea", Pantalla.Principal, Vista.CompartidosTarea ),
            F( VISTAS + "HistorialTareas|VistaListaTarea._archivarTareasForm", "archivar_tareas", true, Method.Post, "email,sesion,id_tarea", Pantalla.Principal, Vista.HistorialTareas ),
            F( VISTAS + "FavoritosTareas|VistaListaTarea._archivarTareasForm", "archivar_tareas", true, Method.Post, "email,sesion,id_tarea", Pantalla.Principal, Vista.FavoritosTareas ),
            F( VISTAS + "CompartidosTarea|VistaListaTarea._archivarTareasForm", "archivar_tareas", true, Method.Post, "email,sesion,id_tarea", Pantalla.Principal, Vista.CompartidosTarea ),
            F( "EditarTarea._formUpdateTarea", "update_tarea", true, Method.Post, "nombre,email,sesion,pictograma,hora_inicio,hora_fin,numero_subtareas,favorito,compartido,id" ),
            F( "EditarTarea._formUpdateSubtarea", "update_subtarea", true, Method.Post, "nombre,email,sesion,pictograma,id" ),
            F( "GUIAgenda._getTareasForm", "get_tareas_agenda", true, Method.Get, "email,sesion,id_agenda" ),
            F( "CompartirAgenda._formCompartirAgenda", "compartir_agenda", true, Method.Post, "email,sesion,id_agenda,email_creador,email_invitado" ),
            F( "AceptarAgendaCompartida._aceptarForm", "aceptar_agenda_compartida", true, Method.Post, "email,sesion,id_agenda,email_creador,email_invitado" ),
            F( "AceptarAgendaCompartida._rechazarForm", "rechazar_agenda_compartida", true, Method.Post, "email,sesion,id_agenda,email_creador,email_invitado" ),
            F( VISTAS + "Tutoriales|VistaListaTutoriales", "get_tutoriales", true, Method.Get, "email,sesion", Pantalla.Principal, Vista.Tutoriales ),
            F( VISTAS + "Historias|VistaListaTutoriales", "get_historias", true, Method.Get, "email,sesion", Pantalla.Principal, Vista.Historias ),
            F( "AddAgendaTutorial._historialAgendasForm", "get_agendas_historial", true, Method.Get, "email,sesion" ),
            F( "AceptarAgendaTutorial._agendaToTutorialForm", "crear_tutorial", true, Method.Post, "email,sesion,id_agenda", Pantalla.Principal, Vista.Tutoriales ),
            F( "EliminarAgendaTutorial._eliminarTutorialForm", "eliminar_tutorial", true, Method.Post, "email,sesion,id_agenda", Pantalla.Principal, Vista.Tutoriales ),
            F( "WebCamToTexture", "upload_captura", true, Method.Post, "imagen", Pantalla.Principal, Vista.None, "." ),
            F( "WebCamToTexture._dataForm", "reconocer_pictograma", true, Method.Post, "email,sesion" ),
            F( "WebCamToTexture._dataFormTutorial", "get_tutorial_pictograma", true, Method.Post, "email,sesion,pictograma" ),
            F( "WebCamToTexture._dataAgendaForm", "get_agenda", true, Method.Get, "email,sesion,id_agenda" ),
            F( "VistaRecompensa", "crear_recompensa", false, Method.Post, "email,sesion,nombre,imagen,favorito", Pantalla.Principal, Vista.CrearRecompensa ),
            F( VISTAS + "CrearRecompensa/Pictograma/Imagen|ImageDecoder", "upload_imagen", true, Method.Post, "imagen", Pantalla.Principal, Vista.CrearRecompensa, "." ),
            F( "ConcederRecompensa._concederRecompensa", "conceder_recompensa", true, Method.Post, "email,sesion,email_usuario,fecha,orden" ),
            F( "RecompensaConseguida._confirmarRecompensa", "confirmar_recompensa", true, Method.Post, "email,sesion,email_tutor,id_agenda,id_calendario,fecha" ),
            F( "VistaHoyTEA", "get_tareas_dia", true, Method.Get, "email,sesion,dia,mes,email_usuario", Pantalla.Principal, Vista.HoyTEA ),
            F( "VistaHoyTEA._formGetRecompensas", "get_recompensas_tareas", true, Method.Get, "email,sesion,id_tarea,email_usuario", Pantalla.Principal, Vista.HoyTEA ),
            F( "VistaHoyTEA._getIdAgendaForm", "get_id_agenda_dia", false, Method.Post, "email,sesion,dia,mes,email_usuario", Pantalla.Principal, Vista.HoyTEA ),
            F( "GUISubtarea.formCompletar", "completar_subtarea", true, Method.Post, "email,sesion,dia,mes,id_subtarea,id_tarea" ),
            F( "VistaSubtareasHoy._subirSForm", "subir_subtareas", false, Method.Post, "email,sesion,id_tarea,nombre,pictograma", Pantalla.Principal, Vista.SubtareasHoy ),
            F( "VistaSubtareasHoy._updateSubtareasOrdenForm", "update_orden_subtareas", true, Method.Post, "email,sesion,id_subtarea,id_tarea,orden" ),
            F( "VistaSubtareasHoy._updateSubtareasOrdenHoyForm", "update_orden_subtareas_dia", true, Method.Post, "email,sesion,dia,mes,email_usuario,id_subtarea,id_tarea,orden", Pantalla.Principal, Vista.SubtareasHoy ),
            F( "VistaSubtareasHoy._cancelarTareasForm", "cancelar_subtareas_dia", true, Method.Post, "email,sesion,email_usuario,id_subtarea,id_tarea,dia,mes,completada", Pantalla.Principal, Vista.SubtareasHoy ),
            F( "VistaSubtareasHoy._asignarSubtareasForm", "asignar_subtareas_dia", true, Method.Post, "email,sesion,email_usuario,id_subtarea_nueva,id_tarea,dia,mes,completada,orden", Pantalla.Principal, Vista.SubtareasHoy ),
            F( "VistaSubtareasHoy._updateSubtareasForm", "update_subtareas", true, Method.Post, "email,sesion,nombre,pictograma,orden,id_subtarea,id_tarea" ),
            F( "Restart", "reiniciar_dia", true, Method.Post, "email,sesion,fecha,id_agenda" ),
            F( "PrincipalController._formAgendasCompartidas", "get_agendas_compartidas_pendientes", true, Method.Get, "email,sesion" ),
            F( "PrincipalController._formRecompensas", "get_recompensas_sin_conceder", true, Method.Get, "email,sesion" ),
            F( "PrincipalController._formRecompensasValidadas", "get_recompensas_concedidas", true, Method.Get, "email,sesion" ),
            F( "VistaAgenda._formCrearAgenda", "crear_agenda", true, Method.Post, "email,sesion,nombre,imagen,favorito,compartido" ),
            F( "VistaAgenda._formUpdateAgenda", "update_agenda", true, Method.Post, "email,sesion,id_agenda,nombre,imagen,favorito,compartido" ),
            F( "VistaAgenda._formGuardarTareas", "guardar_tareas_agenda", true, Method.Post, "email,sesion,id_agenda,id_tarea,nombre,pictograma,hora_inicio,hora_fin,orden" ),
            F( "VistaAgenda._formGuardarSubtareas", "guardar_subtareas", true, Method.Post, "email,sesion,id_tarea,id_subtarea,nombre,pictograma,orden" ),
            F( "VistaAgenda._formEliminarSubtareas", "eliminar_subtareas", true, Method.Post, "email,sesion,id_subtarea" ),
            F( PREFABS + "Tarea|ImageDecoder", "upload_imagen", true, Method.Post, "imagen", Pantalla.Principal, Vista.CrearAgenda, "." ),
            F( PREFABS + "Subtarea|ImageDecoder", "upload_imagen", true, Method.Post, "imagen", Pantalla.Principal, Vista.Subtareas, "." ),
            F( PANTALLAS + "Principal/BarraInferior|ImageDecoder", "upload_imagen", true, Method.Post, "imagen", Pantalla.Principal, Vista.CrearAgenda, "." ),
            F( DIALOGOS + "editTarea|ImageDecoder", "upload_imagen", true, Method.Post, "imagen", Pantalla.Principal, Vista.CrearAgenda, "." ),
            F( DIALOGOS + "editSubtarea|ImageDecoder", "upload_imagen", true, Method.Post, "imagen", Pantalla.Principal, Vista.SubtareasHoy, "." ),
            F( "VistaHoy._formAgendasDia", "get_agendas_dia", true, Method.Get, "email,sesion,dia,mes,email_usuario" ),
            F( "VistaHoy._formTareasDia", "get_tareas_agenda_dia", true, Method.Get, "email,sesion,dia,mes,email_usuario,id_agenda" ),
            F( "VistaHoy._formSubtareasDia", "get_subtareas_agenda_dia", true, Method.Get, "email,sesion,dia,mes,email_usuario,id_agenda" ),
            F( "VistaHoy._formRecompensasDia", "get_recompensas_agenda_dia", true, Method.Get, "email,sesion,dia,mes,email_usuario,id_agenda" ),
            F( "VistaHoy._formTareasAgenda", "get_tareas_agenda", true, Method.Get, "email,sesion,id_agenda" ),
            F( "VistaHoy._formGuardarDia", "guardar_dia", true, Method.Post, "email,sesion,dia,mes,email_usuario,id_agenda,id_tarea,nombre,pictograma,hora_inicio,hora_fin,orden,id_recompensa" ),
            F( VISTAS + "HistorialAgenda|VistaListaAgenda._formLista", "get_agendas_historial", true, Method.Get, "email,sesion" ),
            F( VISTAS + "FavoritosAgenda|VistaListaAgenda._formLista", "get_agendas_favoritas", true, Method.Get, "email,sesion" ),
            F( VISTAS + "CompartidosAgenda|VistaListaAgenda._formLista", "get_agendas_compartidas", true, Method.Get, "email,sesion" ),
            F( "VistaListaAgenda._formFavoritos", "marcar_agendas_favoritas", true, Method.Post, "email,sesion,id_agenda" ),
            F( "VistaListaAgenda._formCompartidos", "marcar_agendas_compartidas", true, Method.Post, "email,sesion,id_agenda" ),
            F( "VistaListaAgenda._formArchivar", "archivar_agendas", true, Method.Post, "email,sesion,id_agenda" ),
            F( VISTAS + "HistorialCalendario|VistaListaCalendario._formLista", "get_calendarios_historial", true, Method.Get, "email,sesion" ),
            F( VISTAS + "FavoritosCalendario|VistaListaCalendario._formLista", "get_calendarios_favoritos", true, Method.Get, "email,sesion" ),
            F( "VistaListaCalendario._formFavoritos", "marcar_calendarios_favoritos", true, Method.Post, "email,sesion,id_calendario" ),
            F( "VistaListaCalendario._formArchivar", "archivar_calendarios", true, Method.Post, "email,sesion,id_calendario" ),
            F( VISTAS + "HistorialRecompensas|VistaListaRecompensa._formLista", "get_recompensas_historial", true, Method.Get, "email,sesion" ),
            F( VISTAS + "FavoritosRecompensa|VistaListaRecompensa._formLista", "get_recompensas_favoritas", true, Method.Get, "email,sesion" ),
            F( "VistaListaRecompensa._formFavoritos", "marcar_recompensas_favoritas", true, Method.Post, "email,sesion,id_recompensa" ),
            F( "VistaListaRecompensa._formArchivar", "archivar_recompensas", true, Method.Post, "email,sesion,id_recompensa" ),
            F( "GUITarea._formCompletar", "completar_tarea", true, Method.Post, "email,sesion,dia,mes,email_usuario,id_tarea,completada,cancelada" ),
            F( "GUITarea._formSubtareas", "get_subtareas", true, Method.Get, "email,sesion,id_tarea" ),
            F( PREFABS + "TareaHoyTEA|GUITarea._formSubtareas", "get_subtareas_dia", true, Method.Get, "email,sesion,id_tarea" ),
        };
        #endregion

        #region Carga
        /// <summary>
        /// Holds the top-level objects made by Crear, one per distinct first path segment
        /// ("Managers", "UIRoot", "Prefabs", "Main Camera"). Buscar, Destinos and the generic pass
        /// start only from these, so an object outside them is never found or filled.
        /// </summary>
        static readonly List<GameObject> _raices = new List<GameObject>();
        /// <summary>
        /// Maps each component type to the serialized fields Serializados found for it. An entry is
        /// filled on first use and kept for every later load, since a type's fields do not change.
        /// </summary>
        static readonly Dictionary<Type, FieldInfo[]> _campos = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Loads the whole scene (Player.LoadScene): builds it, then Awake/OnEnable run.</summary>
        public static void Cargar()
        {
            Player.LoadScene( Construir );
        }

        /// <summary>
        /// The order of steps matters. Objects come first, then slots, references and values, then
        /// the generic pass. Only after that pass come the steps that read fields it may have
        /// filled: popups, pivots, pictures and forms. The generic pass touches only empty fields,
        /// so every explicit assignment has to come before it to take effect.
        /// </summary>
        static void Construir()
        {
            // A reload starts from an empty root list, so roots from an earlier build are no
            // longer searched.
            _raices.Clear();
            // The pointer rests mid-screen (dragged tiles read it to scroll at the edges).
            Input.mousePosition = new Vector3( Screen.width / 2f, Screen.height / 2f, 0f );
            // Created first so that "Managers" is the first root. gm is kept to reach its
            // GUIManager once the screens and views exist.
            GameObject gm = Crear( "Managers/GUIManager", true );
            // Every screen is built inactive, with a UIPanel ahead of its listed components. The
            // enum value's name becomes the object's name, so Pantalla.Login lands at
            // "UIRoot/Pantallas/Login".
            foreach ( var p in Pantallas )
                Crear( PANTALLAS + p.pantalla, false, p.tipos.Prepend( typeof( UIPanel ) ).ToArray() );
            // Views follow the same rule under VISTAS. Their parent "Principal" already exists
            // from the screen loop, and Crear reuses it.
            foreach ( var v in Vistas )
                Crear( VISTAS + v.vista, false, v.tipos.Prepend( typeof( UIPanel ) ).ToArray() );
            // The dialog object's name drops the field's leading underscore, so "_timePicker" is
            // built at "UIRoot/Dialogos/timePicker".
            foreach ( var d in Dialogos )
                Crear( DIALOGOS + d.campo.TrimStart( '_' ), false, d.tipos.Prepend( typeof( UIPanel ) ).ToArray() );
            // Runs after screens, views and dialogs, so paths under them reuse those objects and
            // add only components not already there. Entries marked active stay active themselves,
            // but anything under the inactive "Prefabs" root remains inactive in the hierarchy.
            foreach ( var o in Objetos )
                Crear( o.ruta, o.activo, o.tipos );
            // Creates one active button per destination view, at MENU plus the view's name, and
            // points its MenuElement at that view.
            foreach ( Vista v in Menu )
                Poner( Crear( MENU + v, true, typeof( UIButton ), typeof( MenuElement ) ).GetComponent<MenuElement>(), "_vistaDestino", v );
            // An entry with options becomes a popup, and any other entry a text input. Each one
            // also gets UIButton, CheckFormat and MenuElement, which the wiring below reads.
            foreach ( var r in Registro )
                Crear( PANTALLAS + "Registro/" + r.nombre, true, r.opciones == null ? typeof( UIInput ) : typeof( UIPopupList ), typeof( UIButton ), typeof( CheckFormat ), typeof( MenuElement ) );

            // GUIManager's arrays and windows, the screens' and views' own slots.
            GUIManager guiManager = gm.GetComponent<GUIManager>();
            // The array is indexed by the enum's integer value, so it is one longer than the
            // highest value in the table. Enum values the table leaves out keep a null slot. The
            // view array below is built the same way.
            PantallaController[] pantallas = new PantallaController[ Pantallas.Max( p => ( int )p.pantalla ) + 1 ];
            foreach ( var p in Pantallas )
            {
                pantallas[ ( int )p.pantalla ] = Buscar( PANTALLAS + p.pantalla ).GetComponent<PantallaController>();
                // Each controller is also told which slot it fills.
                Poner( pantallas[ ( int )p.pantalla ], "_pantalla", p.pantalla );
            }
            VistaController[] vistas = new VistaController[ Vistas.Max( v => ( int )v.vista ) + 1 ];
            foreach ( var v in Vistas )
            {
                vistas[ ( int )v.vista ] = Buscar( VISTAS + v.vista ).GetComponent<VistaController>();
                Poner( vistas[ ( int )v.vista ], "_vista", v.vista );
            }
            // Both arrays are handed to GUIManager only after every slot is set.
            Poner( guiManager, "_pantallas", pantallas );
            Poner( guiManager, "_vistas", vistas );
            // The field's own type decides what is stored. Objetivo returns the object at the
            // dialog's path, or that object's component of the field's type, adding the component
            // if it is missing.
            foreach ( var d in Dialogos )
                Poner( guiManager, d.campo, Objetivo( Campo( typeof( GUIManager ), d.campo ).FieldType, DIALOGOS + d.campo.TrimStart( '_' ) ) );
            foreach ( var r in Registro )
            {
                GameObject campo = Buscar( PANTALLAS + "Registro/" + r.nombre );
                // Each input's CheckFormat gets the table's pattern. For example, "password" must
                // match "^.{4,}$", so four characters pass and three do not.
                Poner( campo.GetComponent<CheckFormat>(), "_regularExpresion", r.formato );
                // Popup items come straight from the table, in table order.
                if ( r.opciones != null )
                    campo.GetComponent<UIPopupList>().items = r.opciones.ToList();
            }
            // These are the paths of the registration inputs in table order. Both lists below
            // follow this order, and so does the form's _fields.
            string[] registro = Registro.Select( r => PANTALLAS + "Registro/" + r.nombre ).ToArray();
            // CheckFields gets an array of the inputs' CheckFormat components, and
            // PantallaRegistro gets a list of their MenuElement components.
            Poner( Buscar( PANTALLAS + "Registro" ).GetComponent<CheckFields>(), "_fields", registro.Select( r => Buscar( r ).GetComponent<CheckFormat>() ).ToArray() );
            Poner( Buscar( PANTALLAS + "Registro" ).GetComponent<PantallaRegistro>(), "_elementos", registro.Select( r => Buscar( r ).GetComponent<MenuElement>() ).ToList() );
            // Both region windows, landscape and portrait, get buttons and panels built from the
            // data each window holds.
            foreach ( string ventana in new[] { "ventanaComunidades", "ventanaComunidadesPortrait" } )
                Comunidades( Buscar( DIALOGOS + ventana ).GetComponent<SelectComunity>() );

            // A table entry may match several components. Existe skips those whose type lacks the
            // field and logs a warning, for example another component that a "path|Type.field"
            // entry's type name also matches under that path. Objetivo creates any target object
            // that does not exist yet.
            foreach ( var r in Referencias )
                foreach ( Component c in Destinos( r.destino, out string campo ) )
                    if ( Existe( c.GetType(), campo ) )
                        Poner( c, campo, Objetivo( Campo( c.GetType(), campo ).FieldType, r.objetivo ) );
            // Values are applied after references, so an entry here replaces one there for the
            // same field. Each value is assigned as it is, with no conversion.
            foreach ( var v in Valores )
                foreach ( Component c in Destinos( v.destino, out string campo ) )
                    if ( Existe( c.GetType(), campo ) )
                        Poner( c, campo, v.valor );

            // One generic pass over every component of the app: empty serialized fields get their child.
            foreach ( GameObject raiz in _raices )
                foreach ( MonoBehaviour mb in raiz.GetComponentsInChildren<MonoBehaviour>( true ) )
                    Rellenar( mb );
            // Runs after the generic pass and switches off only the component; the object stays
            // active. The cast requires the listed type to be a Behaviour.
            foreach ( var a in Apagados )
                ( ( Behaviour )Buscar( a.ruta ).GetComponent( a.tipo ) ).enabled = false;
            // Widget reads the popup field's value, which is the child the generic pass made when
            // the scene gave none.
            foreach ( var p in Popups )
            {
                UIPopupList popup = Widget( p.popup ).GetComponent<UIPopupList>();
                popup.items = p.opciones.ToList();
                // When a label is named, every selection change calls that label's
                // SetCurrentSelection.
                if ( p.etiqueta != null )
                    popup.onChange.Add( new EventDelegate( Widget( p.etiqueta ).GetComponent<UILabel>(), "SetCurrentSelection" ) );
            }
            // "Controller" is matched along each component's base-type chain, so every component
            // whose class derives from a type of that name is reached. The field must already hold
            // a component, filled by the generic pass. That component's local x is set, and its y
            // and z become zero.
            foreach ( var p in Pivotes )
                foreach ( Component c in Destinos( p.campo, out string campo ) )
                    ( ( Component )Campo( c.GetType(), campo ).GetValue( c ) ).transform.localPosition = new Vector3( p.x, 0f, 0f );
            // A field holding a UITexture keeps its widget and gets the picture, together with the
            // picture's width and height. Any other field, such as a Texture2D, is set to the
            // loaded texture itself.
            foreach ( var i in Imagenes )
                foreach ( Component c in Destinos( i.destino, out string campo ) )
                    if ( Campo( c.GetType(), campo ).GetValue( c ) is UITexture widget )
                    {
                        widget.mainTexture = Resources.Load<Texture2D>( i.recurso );
                        widget.width = widget.mainTexture.width;
                        widget.height = widget.mainTexture.height;
                    }
                    else
                        Poner( c, campo, Resources.Load<Texture2D>( i.recurso ) );
            // "path|Type.Method" is split at its last dot: the part before names the components
            // and the part after names the method. For "…/Buscador|Buscador.OnChange", every
            // Buscador at or under that path gets an onChange delegate on the input that calls
            // OnChange.
            foreach ( var e in Cambios )
                foreach ( Component c in Destinos( e.destino.Substring( 0, e.destino.LastIndexOf( '.' ) ), out _ ) )
                    Buscar( e.input ).GetComponent<UIInput>().onChange.Add( new EventDelegate( ( MonoBehaviour )c, e.destino.Substring( e.destino.LastIndexOf( '.' ) + 1 ) ) );
            // Forms are configured in one pass and their _fields are filled in a second. This way
            // every form and its object exist before any relative path is resolved.
            List<(NGUIForm form, string[] campos)> formularios = new List<(NGUIForm, string[])>();
            foreach ( Formulario f in Formularios )
                formularios.AddRange( f.Aplicar() );
            // "." stands for the form's own object. Any other name is found relative to that
            // object with transform.Find, so "_email" on the login form means
            // "UIRoot/Pantallas/Login/_email".
            foreach ( var f in formularios )
                Poner( f.form, "_fields", f.campos.Select( c => c == "." ? f.form.gameObject : f.form.transform.Find( c ).gameObject ).ToList() );
        }

        /// <summary>Gives every serialized field of an app component that is still empty its value, as
        /// the scene's objects would: a child named after the field, blank art, empty lists.</summary>
        static void Rellenar( MonoBehaviour c )
        {
            // Only components from the app's own assembly are filled; NGUI and Unity components
            // keep their own defaults. The null test uses Unity's equality, so a destroyed
            // component is skipped too.
            if ( c == null || c.GetType().Assembly != typeof( GUIManager ).Assembly )
                return;
            // Serializados supplies the fields, so only what Unity would serialize is filled,
            // including private [SerializeField] fields declared on base classes.
            foreach ( FieldInfo f in Serializados( c.GetType() ) )
            {
                Type t = f.FieldType;
                object v = f.GetValue( c );
                // The count entry may name the field on the component's own type or on any base
                // type. With no matching entry, the default tuple gives n = 0.
                int n = Cuentas.FirstOrDefault( x => x.campo == c.GetType().Name + "." + f.Name || Heredado( c.GetType(), x.campo, f.Name ) ).n;
                // A null string becomes empty, as a serialized string field would load.
                if ( t == typeof( string ) && v == null )
                    f.SetValue( c, "" );
                else if ( t.IsArray && ( v == null || ( ( Array )v ).Length < Math.Abs( n ) ) )
                {
                    // An array is rebuilt at |n| elements when it is missing or shorter, and its
                    // old elements are dropped. "VistaCalendario.colores" with 7 gives seven
                    // elements, each made by Nuevo under the names "colores0" to "colores6".
                    // "VistaCalendario.days" with -37 gives 37 slots; the loop below runs only for
                    // positive n, so those slots stay at the element type's default.
                    Array a = Array.CreateInstance( t.GetElementType(), Math.Abs( n ) );
                    for ( int i = 0; i < n; i++ )
                        a.SetValue( Nuevo( c, f.Name + i, t.GetElementType(), f ), i );
                    f.SetValue( c, a );
                }
                else if ( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) && ( v == null || ( ( IList )v ).Count < n ) )
                {
                    // A list is grown in place, keeping its elements, from its current count up to
                    // n. With n of zero or less, a missing list is created empty and nothing is
                    // added.
                    IList l = ( IList )( v ?? Activator.CreateInstance( t ) );
                    for ( int i = l.Count; i < n; i++ )
                        l.Add( Nuevo( c, f.Name + i, t.GetGenericArguments()[ 0 ], f ) );
                    f.SetValue( c, l );
                }
                else if ( v == null || ( v is UnityEngine.Object o && o == null ) )
                {
                    // Nuevo returns null for types the scene does not supply, and the field is
                    // then left as it was.
                    object nuevo = Nuevo( c, f.Name, t, f );
                    if ( nuevo != null )
                        f.SetValue( c, nuevo );
                }
            }
        }

        /// <summary>The value of an empty field of type t: a child object (with that widget), blank art, or
        /// the default; null for types the scene does not give.</summary>
        static object Nuevo( MonoBehaviour c, string nombre, Type t, FieldInfo f )
        {
            // Placeholder art is a 2x2 texture named after the field, with the index appended for
            // array and list elements. Mostrar prints that name.
            if ( t == typeof( Texture2D ) || t == typeof( Texture ) )
                return new Texture2D( 2, 2 ) { name = nombre };
            // The text asset is built from the PNG bytes of a blank 2x2 texture.
            if ( t == typeof( TextAsset ) )
                return new TextAsset( new Texture2D( 2, 2 ).EncodeToPNG() );
            // Structs such as colors, vectors and numbers get their default value.
            if ( t.IsValueType )
                return Activator.CreateInstance( t );
            // A child object is made only for GameObject, Transform, components from outside the
            // app's assembly (NGUI and Unity widgets), and the few app types listed here. Any
            // other app type returns null on the next line, and so does an abstract type.
            bool widget = t == typeof( GameObject ) || t == typeof( Transform ) || ( typeof( Component ).IsAssignableFrom( t ) && t.Assembly != typeof( GUIManager ).Assembly )
                || t == typeof( NGUIForm ) || t == typeof( MenuElement ) || t == typeof( ButtonEditarAgenda ) || t == typeof( ImageDecoder ) || t == typeof( GUITarea );
            if ( !widget || t.IsAbstract )
                return null;
            // A child already named after the field, such as one a reference entry created, is
            // reused instead of being duplicated. SetParent with false keeps its local position.
            Transform hijo = c.transform.Find( nombre );
            GameObject go = hijo != null ? hijo.gameObject : new GameObject( nombre );
            go.transform.SetParent( c.transform, false );
            // Extras that match the component's type or one of its base types are added to the
            // child first. Each new app component among them is filled recursively.
            foreach ( var e in Extras.Where( e => e.campo == c.GetType().Name + "." + f.Name || Heredado( c.GetType(), e.campo, f.Name ) ) )
                foreach ( Type et in e.tipos )
                    if ( go.GetComponent( et ) == null )
                        if ( go.AddComponent( et ) is MonoBehaviour extra )
                            Rellenar( extra );
            if ( t == typeof( GameObject ) )
                return go;
            if ( t == typeof( Transform ) )
                return go.transform;
            // The field's own type is then taken from the child or added to it. An app component
            // is filled the same way, so nested widgets get their own children in turn.
            Component comp = go.GetComponent( t ) ?? go.AddComponent( t );
            if ( comp is MonoBehaviour mb )
                Rellenar( mb );
            return comp;
        }

        /// <summary>The object a "Type.field" names (the first such component's).</summary>
        static GameObject Widget( string nombre )
        {
            // First() takes the first component across all roots that matches the type name. The
            // field may hold the object itself or any component on it.
            Component c = Destinos( nombre, out string campo ).First();
            object v = Campo( c.GetType(), campo ).GetValue( c );
            return v is GameObject g ? g : ( ( Component )v ).gameObject;
        }

        /// <summary>
        /// Returns true when the entry names the field on t or on one of its base types, so an
        /// entry written as "Base.field" also applies to a subclass's component. Only the type name
        /// is compared, not the namespace.
        /// </summary>
        static bool Heredado( Type t, string campo, string nombre )
        {
            for ( ; t != null; t = t.BaseType )
                if ( campo == t.Name + "." + nombre )
                    return true;
            return false;
        }

        /// <summary>The registration windows' region buttons and association panels, from the regions the
        /// window itself knows (one panel per region, one button per association).</summary>
        static void Comunidades( SelectComunity ventana )
        {
            // The region table is read from a non-public instance property of the window. It is a
            // dictionary from each region's name to the names of its associations.
            var entidades = ( Dictionary<string, string[]> )typeof( SelectComunity ).GetProperty( "EntidadesPorComunidad", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( ventana );
            List<ButtonComunity> botones = new List<ButtonComunity>();
            List<UIPanel> paneles = new List<UIPanel>();
            // Everything is built under the window's own path, so the landscape and portrait
            // windows each get their own set.
            string ruta = RutaDe( ventana.gameObject );
            // i numbers the regions in the dictionary's enumeration order; a region's panel and
            // its button share the same index.
            int i = 0;
            foreach ( var par in entidades )
            {
                // Region i gets a panel at "Entidades/i" holding a "tabla", with one
                // ButtonEntidades child per association, named 0, 1 and so on. A region with three
                // associations gives tabla/0 to tabla/2, each with a "label" child.
                GameObject panel = Crear( ruta + "/Entidades/" + i, true, typeof( UIPanel ), typeof( UIScrollView ) );
                Crear( ruta + "/Entidades/" + i + "/tabla", true, typeof( UITable ) );
                for ( int j = 0; j < par.Value.Length; j++ )
                {
                    Crear( ruta + "/Entidades/" + i + "/tabla/" + j, true, typeof( UISprite ), typeof( UIButton ), typeof( BoxCollider ), typeof( ButtonEntidades ) );
                    Crear( ruta + "/Entidades/" + i + "/tabla/" + j + "/label", true, typeof( UILabel ) );
                }
                // The region's own button at "Comunidades/i" has a label showing the region's name
                // and is linked to the panel with the same index.
                GameObject boton = Crear( ruta + "/Comunidades/" + i, true, typeof( UISprite ), typeof( UIButton ), typeof( ButtonComunity ) );
                Crear( ruta + "/Comunidades/" + i + "/label", true, typeof( UILabel ) ).GetComponent<UILabel>().text = par.Key;
                Poner( boton.GetComponent<ButtonComunity>(), "_panelToShow", panel.GetComponent<UIPanel>() );
                botones.Add( boton.GetComponent<ButtonComunity>() );
                paneles.Add( panel.GetComponent<UIPanel>() );
                i++;
            }
            // The two lists are set last and in the same order, so button i and panel i belong to
            // the same region.
            Poner( ventana, "_comunidades", botones );
            Poner( ventana, "_panelesEntidades", paneles );
        }
        #endregion

        #region Formularios
        /// <summary>
        /// Holds one row of the Formularios table. Its fields give where the form lives (Destino),
        /// its route, whether it uses Flask, its method, its parameter names, the next screen and
        /// view, and the relative paths of its _fields.
        /// </summary>
        class Formulario
        {
            /// <summary>
            /// Campos is null for forms whose _fields are not set here.
            /// </summary>
            public string Destino, Ruta, Nombres, Campos; public bool Flask; public Method Metodo; public Pantalla Pantalla; public Vista Vista;

            /// <summary>Configures every form this entry names; returns them with the paths of their _fields.</summary>
            public IEnumerable<(NGUIForm, string[])> Aplicar()
            {
                // Only forms that have Campos are returned; the others are configured but not
                // listed.
                List<(NGUIForm, string[])> hechos = new List<(NGUIForm, string[])>();
                string campo;
                // A Destino ending in "|" is a bare path: the object's Transform stands in as the
                // single component, and the form goes on that object. Otherwise Destinos resolves
                // the type name, and the next line overwrites its out field.
                IEnumerable<Component> destinos = Destino.EndsWith( "|" ) ? new Component[] { Buscar( Destino.TrimEnd( '|' ) ).transform } : Destinos( Destino, out campo );
                // The field is whatever follows the last dot, unless the entry is a bare path.
                // "PantallaLogin" has no dot, so its form sits on the component's own object.
                // "VistaGrupos._eliminarGruposForm" gives the field "_eliminarGruposForm".
                campo = Destino.Contains( '.' ) && !Destino.EndsWith( "|" ) ? Destino.Substring( Destino.LastIndexOf( '.' ) + 1 ) : null;
                foreach ( Component c in destinos )
                {
                    // Components that match the type name but lack the field are skipped, with the
                    // warning from Existe.
                    if ( campo != null && !Existe( c.GetType(), campo ) )
                        continue;
                    NGUIForm form;
                    // With no field named, the NGUIForm on the component's object is reused or
                    // added.
                    if ( campo == null )
                        form = c.GetComponent<NGUIForm>() ?? c.gameObject.AddComponent<NGUIForm>();
                    else
                    {
                        FieldInfo f = Campo( c.GetType(), campo );
                        object actual = f.GetValue( c );
                        // An empty field, whether null or destroyed, gets the object at the
                        // component's path plus "/" plus the field name, which is created if
                        // needed. The form then sits on that object.
                        if ( actual == null || ( actual is UnityEngine.Object o && o == null ) )
                            f.SetValue( c, actual = Objetivo( f.FieldType, RutaDe( c.gameObject ) + "/" + campo ) );
                        GameObject go = actual is GameObject g ? g : ( ( Component )actual ).gameObject;
                        form = go.GetComponent<NGUIForm>() ?? go.AddComponent<NGUIForm>();
                    }
                    // The route and the URL both take the table's route.
                    Poner( form, "_route", Ruta );
                    Poner( form, "_url", Ruta );
                    Poner( form, "_usingFlaskAPI", Flask );
                    // Non-Flask forms get Method.None, whatever the table says.
                    Poner( form, "_method", Flask ? Metodo : Method.None );
                    // The comma-separated names become the list of request parameter names.
                    Poner( form, "_names", Nombres.Split( ',' ).ToList() );
                    Poner( form, "_siguientePantalla", Pantalla );
                    Poner( form, "_siguienteVista", Vista );
                    if ( Campos != null )
                        hechos.Add( ( form, Campos.Split( ',' ) ) );
                }
                return hechos;
            }
        }

        /// <summary>
        /// The defaults give Principal as the next screen, no next view and no _fields. Short rows
        /// such as "SesionManager" therefore set only route, mode, method and names.
        /// </summary>
        static Formulario F( string destino, string ruta, bool flask, Method metodo, string nombres, Pantalla pantalla = Pantalla.Principal, Vista vista = Vista.None, string campos = null )
        {
            return new Formulario { Destino = destino, Ruta = ruta, Flask = flask, Metodo = metodo, Nombres = nombres, Pantalla = pantalla, Vista = vista, Campos = campos };
        }
        #endregion

        #region Utilidades
        /// <summary>
        /// Lets the tables write type lists inline; T() with no arguments gives an empty array.
        /// </summary>
        static Type[] T( params Type[] tipos ) { return tipos; }

        /// <summary>
        /// An unset variable gives "", so the fast-login fields always hold a string.
        /// </summary>
        static string Ajuste( string nombre ) { return Environment.GetEnvironmentVariable( nombre ) ?? ""; }

        /// <summary>Creates the object at path (and its missing parents, active) with the components.</summary>
        static GameObject Crear( string ruta, bool activo, params Type[] tipos )
        {
            // Slashes at both ends are trimmed. The first segment selects or creates a root, and
            // each later segment reuses a child of that name or creates one.
            string[] partes = ruta.Trim( '/' ).Split( '/' );
            GameObject go = _raices.FirstOrDefault( r => r.name == partes[ 0 ] );
            if ( go == null )
                _raices.Add( go = new GameObject( partes[ 0 ] ) );
            // Missing intermediate objects are created active, under the object found so far.
            for ( int i = 1; i < partes.Length; i++ )
            {
                Transform hijo = go.transform.Find( partes[ i ] );
                if ( hijo == null )
                {
                    hijo = new GameObject( partes[ i ] ).transform;
                    hijo.SetParent( go.transform, false );
                }
                go = hijo.gameObject;
            }
            // A component already present is not added again, so calling Crear twice for one path
            // with overlapping types adds nothing twice.
            foreach ( Type t in tipos )
                if ( go.GetComponent( t ) == null )
                    go.AddComponent( t );
            // Only the leaf object is switched off. Passing true never switches an earlier
            // inactive object back on.
            if ( !activo )
                go.SetActive( false );
            return go;
        }

        /// <summary>The object at path ("a/b/c", a leading "/" allowed; "name[n]" is the n-th child of that
        /// name), inactive ones too; null if there is none.</summary>
        public static GameObject Buscar( string ruta )
        {
            // The first segment must name a root; each later segment walks down one child.
            string[] partes = ruta.Trim( '/' ).Split( '/' );
            GameObject go = _raices.FirstOrDefault( r => r != null && r.name == partes[ 0 ] );
            for ( int i = 1; i < partes.Length && go != null; i++ )
            {
                string nombre = partes[ i ];
                int n = 0;
                // "name[n]" is parsed only when "[" is not the first character and the text
                // between the brackets is an integer. Otherwise the whole segment is the name and
                // n stays 0.
                int a = nombre.LastIndexOf( '[' );
                if ( a > 0 && nombre.EndsWith( "]" ) && int.TryParse( nombre.Substring( a + 1, nombre.Length - a - 2 ), out n ) )
                    nombre = nombre.Substring( 0, a );
                Transform hijo = null;
                // k counts the children with a matching name, so "Pictograma[1]" selects the
                // second child named Pictograma and plain "Pictograma" selects the first. Inactive
                // children count too.
                for ( int j = 0, k = 0; j < go.transform.childCount; j++ )
                    if ( go.transform.GetChild( j ).name == nombre && k++ == n )
                    {
                        hijo = go.transform.GetChild( j );
                        break;
                    }
                // A missing step ends the walk, and the result is null.
                go = hijo == null ? null : hijo.gameObject;
            }
            return go;
        }

        /// <summary>
        /// Built from the object upward through its parents. For example, the registration input
        /// "email" gives "UIRoot/Pantallas/Registro/email", the same form Buscar accepts.
        /// </summary>
        public static string RutaDe( GameObject go )
        {
            string ruta = go.name;
            for ( Transform t = go.transform.parent; t != null; t = t.parent )
                ruta = t.name + "/" + ruta;
            return ruta;
        }

        /// <summary>The components a table entry names ("Type.field" or "path|Type.field"), and the field.</summary>
        static IEnumerable<Component> Destinos( string destino, out string campo )
        {
            // Everything before the first "|" is a path that limits the search to that object and
            // its descendants.
            string ruta = null;
            if ( destino.Contains( '|' ) )
            {
                ruta = destino.Substring( 0, destino.IndexOf( '|' ) );
                destino = destino.Substring( destino.IndexOf( '|' ) + 1 );
            }
            // The type name runs up to the first dot. With no dot, the whole string is the type
            // name and the field is null.
            int punto = destino.IndexOf( '.' );
            string tipo = punto < 0 ? destino : destino.Substring( 0, punto );
            campo = punto < 0 ? null : destino.Substring( punto + 1 );
            // Without a path, every root is searched.
            IEnumerable<GameObject> objetos = ruta != null ? new[] { Buscar( ruta ) } : _raices;
            // The search includes inactive objects and every descendant of the path's object. So
            // "…/Vistas/Hoy|ButtonEditarAgenda._vistaEditar" reaches both ButtonEditarAgenda
            // children, "_buttonEditarLand" and "_buttonEditarPort". The result is materialized as
            // a list, so objects that callers create while looping do not change it.
            return objetos.SelectMany( o => o.GetComponentsInChildren<Component>( true ) ).Where( c => EsDe( c.GetType(), tipo ) ).ToList();
        }

        /// <summary>
        /// Compares the name against the type and each base type, without the namespace.
        /// </summary>
        static bool EsDe( Type t, string nombre )
        {
            for ( ; t != null; t = t.BaseType )
                if ( t.Name == nombre )
                    return true;
            return false;
        }

        /// <summary>The value for a field of type t that names the object(s) at the given path(s).</summary>
        static object Objetivo( Type t, string rutas )
        {
            // Takes comma-separated paths. VistaAR._background names "UIRoot/Fondo" and
            // "UIRoot/Pantallas/Principal/Fondo", which gives a two-element array or list.
            string[] lista = rutas.Split( ',' );
            // Uses the element type of an array, the first type argument of a generic type, or
            // otherwise the type itself.
            Type elemento = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[ 0 ] : t;
            object[] valores = lista.Select( r =>
            {
                // Paths that do not exist yet are created active.
                GameObject go = Buscar( r ) ?? Crear( r, true );
                if ( elemento == typeof( GameObject ) )
                    return go;
                // For a component element type, the object's existing component is reused or a new
                // one is added.
                return ( object )( go.GetComponent( elemento ) ?? go.AddComponent( elemento ) );
            } ).ToArray();
            // Array.Copy moves the object[] values into an array of the element type.
            if ( t.IsArray )
            {
                Array a = Array.CreateInstance( elemento, valores.Length );
                Array.Copy( valores, a, valores.Length );
                return a;
            }
            // Any generic type is treated as a list type with a parameterless constructor.
            if ( t.IsGenericType )
            {
                IList l = ( IList )Activator.CreateInstance( t );
                foreach ( object v in valores )
                    l.Add( v );
                return l;
            }
            // A plain field takes only the first path.
            return valores[ 0 ];
        }

        static IEnumerable<FieldInfo> Serializados( Type tipo )
        {
            // The field list is computed once per type.
            if ( !_campos.TryGetValue( tipo, out FieldInfo[] campos ) )
            {
                List<FieldInfo> lista = new List<FieldInfo>();
                // Walks up the base chain to MonoBehaviour but stops before it. DeclaredOnly on
                // each level also picks up private fields of base classes, which a single
                // GetFields call does not return.
                for ( Type t = tipo; t != null && t != typeof( MonoBehaviour ); t = t.BaseType )
                    lista.AddRange( t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly )
                        .Where( f => ( f.IsPublic && !f.IsDefined( typeof( NonSerializedAttribute ), false ) ) || f.IsDefined( typeof( SerializeField ), false ) ) );
                // The result is stored in the cache before it is returned.
                _campos[ tipo ] = campos = lista.ToArray();
            }
            return campos;
        }

        /// <summary>Whether the field exists; a table entry naming a field the code does not have is reported.</summary>
        static bool Existe( Type tipo, string nombre )
        {
            // Searches the declared instance fields along the base chain, the same way Campo does.
            for ( Type t = tipo; t != null; t = t.BaseType )
                if ( t.GetField( nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) != null )
                    return true;
            // The warning names the component's type and the missing field; callers then skip that
            // component.
            Debug.LogWarning( "Scene table: " + tipo.Name + " has no field " + nombre );
            return false;
        }

        static FieldInfo Campo( Type tipo, string nombre )
        {
            for ( Type t = tipo; t != null; t = t.BaseType )
            {
                FieldInfo f = t.GetField( nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
                if ( f != null )
                    return f;
            }
            // Unlike Existe, a missing field is an error here, so callers that skip the Existe
            // check require the field to exist.
            throw new MissingFieldException( tipo.Name, nombre );
        }

        /// <summary>
        /// Sets the field by reflection; the value's type has to fit the field.
        /// </summary>
        static void Poner( object c, string campo, object valor )
        {
            Campo( c.GetType(), campo ).SetValue( c, valor );
        }
        #endregion

        #region Pantalla táctil y presentación
        /// <summary>What a tap does: calls method on the component (type name) of the object at path, or of its
        /// nearest parent that has one (as a button's onClick names the screen's handler), with
        /// the argument converted to the method's parameter (text, number, enum, bool, or an object path).</summary>
        public static object Tocar( string ruta, string componente, string metodo, string argumento = null )
        {
            // An unknown path fails with ArgumentException before anything runs.
            GameObject go = Buscar( ruta ) ?? throw new ArgumentException( "No object at " + ruta );
            Component c = null;
            // The component is looked for on the object first and then on each parent in turn. The
            // first match by type name, base types included, is used.
            for ( Transform t = go.transform; t != null && c == null; t = t.parent )
                c = t.GetComponents<Component>().FirstOrDefault( x => EsDe( x.GetType(), componente ) );
            if ( c == null )
                throw new ArgumentException( ruta + " has no " + componente );
            // Only zero or one argument is ever passed.
            int n = argumento == null ? 0 : 1;
            MethodInfo m = null;
            // A candidate may have at most n required parameters (those without a default and not
            // params) and at least n parameters in all. The one with the fewest parameters wins,
            // and a derived type's methods are tried before its base's. With one argument,
            // Foo(int) is chosen over Foo(int, bool = false).
            for ( Type t = c.GetType(); t != null && m == null; t = t.BaseType )
                m = t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly )
                    .Where( x => x.Name == metodo && x.GetParameters().Count( p => !p.HasDefaultValue && !p.IsDefined( typeof( ParamArrayAttribute ) ) ) <= n && x.GetParameters().Length >= n )
                    .OrderBy( x => x.GetParameters().Length ).FirstOrDefault();
            if ( m == null )
                throw new ArgumentException( componente + " has no method " + metodo + " taking " + n + " argument(s)" );
            ParameterInfo[] ps = m.GetParameters();
            // The first parameter gets the converted argument. The rest take their default value,
            // or an empty array for a params parameter.
            object[] args = ps.Select( ( p, i ) => i < n ? Convertir( argumento, p.ParameterType )
                : p.IsDefined( typeof( ParamArrayAttribute ) ) ? Array.CreateInstance( p.ParameterType.GetElementType(), 0 ) : p.DefaultValue ).ToArray();
            try
            {
                return m.Invoke( c, args );
            }
            catch ( TargetInvocationException e )
            {
                // Rethrows the handler's own exception with its original stack, instead of the
                // reflection wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture( e.InnerException ).Throw();
                // Never reached; it only tells the compiler that the catch block does not fall
                // through.
                throw;
            }
        }

        /// <summary>Whether a tap on the object is refused: its button is greyed out through isEnabled, which turns
        /// NGUI's collider off, and it is not the item being dragged, which still gets its drag. A button whose
        /// component is only switched off still takes the click that the scene wires to the object.</summary>
        public static bool Deshabilitado( GameObject go )
        {
            // A null object counts as not disabled.
            UIButton boton = go?.GetComponent<UIButton>();
            // Both conditions must hold: the button is greyed out and it is not being dragged.
            return boton != null && boton.state == UIButtonColor.State.Disabled && !UIDragDropItem.draggedItems.Exists( d => d.gameObject == go );
        }

        static object Convertir( string s, Type t )
        {
            // String and object parameters take the text unchanged.
            if ( t == typeof( string ) || t == typeof( object ) )
                return s;
            // Enum names are parsed case-insensitively.
            if ( t.IsEnum )
                return Enum.Parse( t, s, true );
            // Expects "x,y" with a dot for decimals whatever the machine's culture, for example
            // "1.5,-2".
            if ( t == typeof( Vector2 ) )
                return new Vector2( float.Parse( s.Split( ',' )[ 0 ], System.Globalization.CultureInfo.InvariantCulture ), float.Parse( s.Split( ',' )[ 1 ], System.Globalization.CultureInfo.InvariantCulture ) );
            if ( t == typeof( GameObject ) )
                return Buscar( s );
            // A component parameter takes the object at the path and that object's component of
            // the parameter's type.
            if ( typeof( Component ).IsAssignableFrom( t ) )
                return Buscar( s ).GetComponent( t );
            // Anything else goes through Convert with the invariant culture, for example "3" for
            // an int or "true" for a bool.
            return Convert.ChangeType( s, t, System.Globalization.CultureInfo.InvariantCulture );
        }

        /// <summary>What typing does: sets the input's value (raising its onChange) and, as in NGUI, shows the
        /// typed text in its label even when the value was already that text; a popup's selection,
        /// a toggle ("true"/"false") or a label's text.</summary>
        public static void Escribir( string ruta, string texto )
        {
            GameObject go = Buscar( ruta ) ?? throw new ArgumentException( "No object at " + ruta );
            // The checks run in this order, so an object that has both an input and a label is
            // typed into, not relabelled.
            if ( go.GetComponent<UIInput>() != null )
            {
                go.GetComponent<UIInput>().value = texto;
                // UpdateLabel refreshes the shown text even when setting the same value raised no
                // change.
                go.GetComponent<UIInput>().UpdateLabel();
            }
            else if ( go.GetComponent<UIPopupList>() != null )
                go.GetComponent<UIPopupList>().value = texto;
            else if ( go.GetComponent<UIToggle>() != null )
                go.GetComponent<UIToggle>().value = bool.Parse( texto );
            else if ( go.GetComponent<UILabel>() != null )
                go.GetComponent<UILabel>().text = texto;
            else
                throw new ArgumentException( ruta + " has no UIInput, UIPopupList or UILabel" );
        }

        /// <summary>What the screen shows: current screen and view, open dialogs, the texts of their
        /// active labels, inputs and popups, and their disabled buttons (with their paths, for tap and type).</summary>
        public static string Mostrar()
        {
            // Reads the current screen and view from the GUIManager singleton.
            GUIManager gm = Manager<GUIManager>.Instance;
            StringBuilder sb = new StringBuilder();
            GameObject pantalla = Buscar( PANTALLAS + gm.PantallaActual );
            sb.AppendLine( "Pantalla: " + gm.PantallaActual + "   Vista: " + gm.VistaActual );
            // The screen's listing leaves out the Vistas container, because its views are listed
            // separately.
            if ( pantalla != null )
                Textos( sb, pantalla, Buscar( VISTAS.TrimEnd( '/' ) ) );
            // Only the Principal screen shows a view, and only one that exists in the scene.
            if ( gm.PantallaActual == Pantalla.Principal && Buscar( VISTAS + gm.VistaActual ) != null )
            {
                sb.AppendLine( "Vista " + gm.VistaActual + ":" );
                Textos( sb, Buscar( VISTAS + gm.VistaActual ), null );
            }
            // Each active dialog under "UIRoot/Dialogos" is listed in child order.
            foreach ( Transform d in Buscar( UI + "/Dialogos" ).transform )
                if ( d.gameObject.activeSelf )
                {
                    sb.AppendLine( "Diálogo " + d.name + ":" );
                    Textos( sb, d.gameObject, null );
                }
            return sb.ToString();
        }

        static void Textos( StringBuilder sb, GameObject raiz, GameObject excepto )
        {
            // GetComponentsInChildren is called without includeInactive, so only active objects
            // are listed.
            foreach ( Component c in raiz.GetComponentsInChildren<Component>() )
            {
                // The comparison includes a trailing slash, so a sibling whose name merely starts
                // with the excluded name is not dropped.
                if ( excepto != null && RutaDe( c.gameObject ).StartsWith( RutaDe( excepto ) + "/" ) )
                    continue;
                // Inputs print "[text]", using their label's text and falling back to the value.
                // Popups print "<value>", and textures print "<name WxH>", so a placeholder shows
                // its field name and 2x2. A label prints only when it is enabled and non-empty and
                // its object and parent hold no UIInput, so an input's text is not printed twice.
                string texto = c is UIInput i ? "[" + ( ( i.label ?? i.GetComponentInChildren<UILabel>() )?.text ?? i.value ) + "]" : c is UIPopupList p ? "<" + p.value + ">"
                    : c is UITexture t && t.mainTexture != null ? "<" + ( string.IsNullOrEmpty( t.mainTexture.name ) ? "" : t.mainTexture.name + " " ) + t.mainTexture.width + "x" + t.mainTexture.height + ">" : c is UILabel l && l.enabled && !string.IsNullOrEmpty( l.text )
                    && c.GetComponent<UIInput>() == null && ( c.transform.parent == null || c.transform.parent.GetComponent<UIInput>() == null ) ? l.text : null;
                // Newlines become " / " so that each entry stays on one line.
                if ( texto != null )
                    sb.AppendLine( "  " + RutaDe( c.gameObject ) + " = " + texto.Replace( "\n", " / " ) );
                // Disabled buttons are listed on a line of their own after the object's text.
                if ( c is UIButton && Deshabilitado( c.gameObject ) )
                    sb.AppendLine( "  " + RutaDe( c.gameObject ) + " (disabled)" );
            }
        }
        #endregion
    }
}
