/*
 * Checks that a bank position query saved as the favourite comes back with the same settings
 * through a new persistence object, without its result tables. It also checks that another user
 * name finds no favourite. Sistema and the user name are set in the global singleton first, and
 * they stay set afterwards.
 */
using BrilalinComun;
using DrabeRia;
using System;
using System.Data;
using Xunit;

namespace Pruebas
{
    public class PruebasFavorita
    {
        [Fact]
        public void LaFavoritaSeGuardaYSeCargaPorUsuario()
        {
            TmspStrgyVarGlobales lGlobales = TmspStrgyVarGlobales.GetInstancia();
            lGlobales.Sistema = "DrabeRiaPruebas";
            lGlobales.Usuario.Nombre = "prueba";
            TmspConsBancosPosicion lConsulta = new TmspConsBancosPosicion
            {
                FechaFinal = new DateTime(2026, 12, 31), MonedaId = 2, FiltrarConsulta = true,
                TipoFiltro = TmspConsBancosPosicion.TmspFiltroConsulta.fltrcnsltTipoCuenta, IdFiltro = 7,
                NombreFiltro = "Ahorro", NombreConsultaFavorita = "Fin de mes", Id = Guid.NewGuid(),
                TblDesglose = new DataTable(), TblTotales = new DataTable()
            };

            new TmspPersConsBancosPosicion().GuardarFavorita(lConsulta);
            TmspConsBancosPosicion lCargada = (TmspConsBancosPosicion)new TmspPersConsBancosPosicion().CargarFavorita();

            // Value tuples compare field by field, so one Equal checks every setting at once.
            Func<TmspConsBancosPosicion, object> lAjustes = c => (c.FechaFinal, c.MonedaId, c.FiltrarConsulta,
                c.TipoFiltro, c.IdFiltro, c.NombreFiltro, c.NombreConsultaFavorita, c.Id);
            Assert.Equal(lAjustes(lConsulta), lAjustes(lCargada));
            // Empty tables were saved, yet they are expected back as null.
            Assert.Null(lCargada.TblDesglose);
            Assert.Null(lCargada.TblTotales);
            lGlobales.Usuario.Nombre = "otro";
            // With another user name, the persistence finds nothing saved and returns null.
            Assert.Null(new TmspPersConsBancosPosicion().CargarFavorita());
        }
    }
}
