// The account jobs: start-up, register, log in, log out, and their error paths.
using TallaRen;
using Xunit;

namespace TallaRen.Tests
{
    public class CuentaTests : PruebaApp
    {
        public CuentaTests( AppFixture f ) : base( f ) { }

        [Fact]
        public void RegistrarYEntrarLlevaALaPantallaPrincipal()
        {
            string email = NuevaCuenta();

            Assert.Equal( Pantalla.Principal, GM.PantallaActual );
            Assert.Equal( email, Manager<SesionManager>.Instance._Usuario._Email );
            Assert.Contains( "Ana López", Pantalla_ );
            Assert.NotNull( Servidor.BuscarUsuario( email ) );
        }
    }
}
