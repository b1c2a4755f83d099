// The start: does the Unity player's part. Loads the scene, runs the frame loop, and stands in for
// the touch screen and the display with commands read on standard input.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace TallaRen.Host
{
    /// <summary>
    /// Main's frame loop and Ejecutar share one thread, so each command acts on the scene between
    /// two frames, never during one; the reader thread only fills the queue.
    /// </summary>
    public static class Program
    {
        const string AYUDA = @"Commands:
  tap <object path> <Component>.<Method> [argument]   call a handler, as a button's onClick does (not when disabled)
  type <object path> <text>                           type into an input (raises its onChange)
  pick <file>                                         the file the next file dialog answers with
  wait [seconds]                                      let time pass (default 1), and pending requests finish
  show                                                current screen and view, open dialogs, their texts, disabled buttons
  quit";

        public static void Main()
        {
            // Threads that have no culture of their own then format and parse numbers with the
            // invariant rules, for example a point rather than a comma for decimals.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Console.WriteLine( AYUDA );
            BlockingCollection<string> cola = new BlockingCollection<string>();
            // Reading on a background thread keeps the blocking ReadLine out of the frame loop. At
            // end of input it queues quit, so a piped script ends the program after its last
            // command.
            Thread lector = new Thread( () =>
            {
                string linea;
                while ( ( linea = Console.ReadLine() ) != null )
                    cola.Add( linea );
                cola.Add( "quit" );
            } ) { IsBackground = true };
            lector.Start();

            Escena.Cargar();
            while ( true )
            {
                Player.Frame();
                // Every command that arrived since the last frame runs before the next frame; quit
                // leaves Main straight away.
                while ( cola.TryTake( out string linea ) )
                    if ( !Ejecutar( linea.Trim() ) )
                        return;
                // This gives roughly 30 frames per real second while idle, the same rate Esperar
                // counts per second.
                Thread.Sleep( 33 );
            }
        }

        /// <summary>Runs one command on the frame thread; false for quit.</summary>
        static bool Ejecutar( string linea )
        {
            // The line splits into at most three parts, so the last part keeps its spaces: "tap
            // Panel/Ok Form.Send a b" gives "tap", "Panel/Ok", "Form.Send a b".
            string[] partes = linea.Split( ' ', 3, StringSplitOptions.RemoveEmptyEntries );
            if ( partes.Length == 0 )
                return true;
            try
            {
                switch ( partes[ 0 ] )
                {
                    case "quit":
                        return false;
                    // The when guards send commands with too few parts to default, which prints
                    // the help.
                    case "tap" when partes.Length >= 3:
                        if ( Escena.Deshabilitado( Escena.Buscar( partes[ 1 ] ) ) )
                        {
                            Console.WriteLine( partes[ 1 ] + " is disabled" );
                            break;
                        }
                        string[] resto = partes[ 2 ].Split( ' ', 2 );
                        // The last dot splits component from method, so "A.B.Click" gives
                        // component "A.B" and method "Click".
                        int punto = resto[ 0 ].LastIndexOf( '.' );
                        Escena.Tocar( partes[ 1 ], resto[ 0 ].Substring( 0, punto ), resto[ 0 ].Substring( punto + 1 ), resto.Length > 1 ? resto[ 1 ] : null );
                        break;
                    case "type" when partes.Length >= 2:
                        Escena.Escribir( partes[ 1 ], partes.Length > 2 ? partes[ 2 ] : "" );
                        break;
                    case "pick" when partes.Length >= 2:
                        // Cutting "pick " from the trimmed line keeps any spaces inside the file
                        // name, which the three-way split would not.
                        FileBrowser.NextPick = linea.Substring( 5 ).Trim();
                        break;
                    case "wait":
                        // A number that fails to parse throws FormatException, which the catch
                        // below reports.
                        Esperar( partes.Length > 1 ? float.Parse( partes[ 1 ], CultureInfo.InvariantCulture ) : 1f );
                        break;
                    case "show":
                        Console.Write( Escena.Mostrar() );
                        break;
                    default:
                        Console.WriteLine( AYUDA );
                        break;
                }
            }
            catch ( Exception e )
            {
                // Argument and format errors print only their type and message; any other
                // exception prints in full. The command loop goes on either way.
                Console.WriteLine( "! " + ( e is ArgumentException || e is FormatException ? e.GetType().Name + ": " + e.Message : e.ToString() ) );
            }
            return true;
        }

        /// <summary>Frames for that many simulated seconds, then until no web request is pending for a few frames.</summary>
        public static void Esperar( float segundos )
        {
            // Runs segundos times 30 frames, rounded up; "wait 2.5" runs 75 frames.
            for ( int i = 0; i < segundos * 30; i++ )
            {
                Player.Frame();
                Thread.Sleep( 2 );
            }
            // This cap of 10 real seconds ends the settling phase even if requests never drain.
            DateTime limite = DateTime.UtcNow.AddSeconds( 10 );
            // Settling ends after 5 frames in a row with no pending request; a frame with one
            // pending resets the count to 0.
            for ( int quietos = 0; quietos < 5 && DateTime.UtcNow < limite; )
            {
                Player.RunUntil( () => Player.PendingRequests == 0, 10f );
                Player.Frame();
                quietos = Player.PendingRequests == 0 ? quietos + 1 : 0;
            }
        }
    }
}
