/*
 * Runs the bank position query and the pick lists against a local PostgreSQL database. xUnit
 * builds a new test class object for each test, so the constructor truncates and reseeds the four
 * tables before each one. It also gives the global singleton a fresh session. Parallel runs are
 * off for the assembly, since all tests share those tables and that singleton. Consultar fixes the
 * final date and fills a query through a new TmspPersConsBancosPosicion. Filas flattens a table
 * into comma-separated rows joined by semicolons, for exact comparison.
 */
using BrilalinComun;
using DrabeRia;
using Npgsql;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pruebas
{
    public class PruebasBaseDatos
    {
        private const string CCadena = "Host=localhost;Port=5433;Username=postgres;Database=postgres";

        public PruebasBaseDatos()
        {
            using (NpgsqlConnection lConexion = new NpgsqlConnection(CCadena))
            {
                lConexion.Open();
                new NpgsqlCommand(@"TRUNCATE BANCOS, TIPOS_CTAS_BAN, CUENTAS_BANCARIAS, MOVS_CTABAN;
                    INSERT INTO BANCOS VALUES (1, 'Norte'), (2, 'Austral');
                    INSERT INTO TIPOS_CTAS_BAN VALUES (1, 'Cheques'), (2, 'Ahorro');
                    INSERT INTO CUENTAS_BANCARIAS VALUES (1, 'Operativa', 1, 2, 1), (2, 'Transito', 1, 2, 1),
                        (3, 'Vacia', 1, 2, 1), (4, 'Reserva', 2, 1, 1), (5, 'Dolares', 1, 1, 2), (6, 'Sobregiro', 2, 2, 2);
                    INSERT INTO MOVS_CTABAN VALUES (1, '2026-12-01', 100, 'D'), (1, '2026-12-02', 50, 'R'),
                        (1, '2026-12-03', 30, 'T'), (1, '2026-12-04', -20, 'T'), (1, '2027-01-05', 999, 'D'),
                        (2, '2026-12-01', 10, 'T'), (4, '2026-12-31', 40, 'D'),
                        (5, '2026-12-01', 70, 'D'), (6, '2026-12-01', -70, 'D');", lConexion).ExecuteNonQuery();
            }
            // Set after seeding, so the persistence objects each test constructs, which read
            // SesionBD at construction, get this session.
            TmspStrgyVarGlobales.GetInstancia().SesionBD = new TmspSesionBD(CCadena);
        }

        private static TmspConsBancosPosicion Consultar(int AMonedaId, bool AFiltrar = false,
            TmspConsBancosPosicion.TmspFiltroConsulta ATipoFiltro = 0, int AIdFiltro = 0)
        {
            TmspConsBancosPosicion lConsulta = new TmspConsBancosPosicion
            {
                FechaFinal = new DateTime(2026, 12, 31), MonedaId = AMonedaId,
                FiltrarConsulta = AFiltrar, TipoFiltro = ATipoFiltro, IdFiltro = AIdFiltro
            };
            new TmspPersConsBancosPosicion().ObtenerDatos(lConsulta);
            return lConsulta;
        }

        private static string Filas(DataTable ATabla)
        {
            // The invariant culture prints decimals with a dot, as in 150.00, whatever the
            // machine's locale.
            return string.Join(";", ATabla.Rows.Cast<DataRow>().Select(r => string.Join(",",
                r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
        }

        [Fact]
        public void ObtenerDatosDaLasCuentasConSaldoYSusTotales()
        {
            TmspConsBancosPosicion lConsulta = Consultar(1);

            // Of the currency-1 accounts only Operativa and Reserva are expected; Transito and
            // Vacia are not. The movement of 999, dated after the final date, is not in
            // Operativa's figures.
            Assert.Equal("Operativa,150.00,100.00,30.00,20.00;Reserva,40.00,40.00,0,0", Filas(lConsulta.TblDesglose));
            // The totals add the breakdown columns, 150 + 40 = 190 and 100 + 40 = 140, then 30 and
            // 20, and end with the row count, 2.
            Assert.Equal("190.00,140.00,30.00,20.00,2", Filas(lConsulta.TblTotales));
        }

        [Fact]
        public void ElFiltroDejaSoloLasCuentasDelBancoODelTipo()
        {
            // Bank 1 keeps Operativa and type 1 keeps Reserva, so each filter drops the other
            // account.
            Assert.Equal("Operativa,150.00,100.00,30.00,20.00",
                Filas(Consultar(1, true, TmspConsBancosPosicion.TmspFiltroConsulta.fltrcnsltBanco, 1).TblDesglose));
            Assert.Equal("Reserva,40.00,40.00,0,0",
                Filas(Consultar(1, true, TmspConsBancosPosicion.TmspFiltroConsulta.fltrcnsltTipoCuenta, 1).TblDesglose));
        }

        [Fact]
        public void SaldosQueSeAnulanDejanLosTotalesVacios()
        {
            TmspConsBancosPosicion lConsulta = Consultar(2);

            // Dolares 70 and Sobregiro -70 cancel out, and the totals table is expected to have
            // neither columns nor rows.
            Assert.Equal("Dolares,70.00,70.00,0,0;Sobregiro,-70.00,-70.00,0,0", Filas(lConsulta.TblDesglose));
            Assert.Equal(0, lConsulta.TblTotales.Columns.Count + lConsulta.TblTotales.Rows.Count);
        }

        [Fact]
        public void UnErrorDeLaBaseDeDatosDejaLaConsultaVaciaYLaSesionUtil()
        {
            // A session on a database other than the seeded one, where the query is expected to
            // fail.
            TmspSesionBD lSesionBD = new TmspSesionBD("Host=localhost;Port=5433;Username=postgres;Database=template1");
            TmspStrgyVarGlobales.GetInstancia().SesionBD = lSesionBD;
            // Tables are set beforehand, so the null checks below show that the failure cleared
            // them.
            TmspConsBancosPosicion lConsulta = new TmspConsBancosPosicion { TblDesglose = new DataTable(), TblTotales = new DataTable() };

            TmspException lError = Assert.Throws<TmspException>(() => new TmspPersConsBancosPosicion().ObtenerDatos(lConsulta));

            // Matches the text RedactarError builds for the action "generar".
            Assert.StartsWith("No se pudo generar la consulta", lError.Message);
            Assert.Null(lConsulta.TblDesglose);
            Assert.Null(lConsulta.TblTotales);
            // The same session must still run a plain query after the failure.
            lSesionBD.SetQuery("SELECT 1");
            Assert.Equal(1, lSesionBD.EjecutarQueryVista().Rows.Count);
        }

        [Fact]
        public void LasListasDeSeleccionVanEnOrdenDeNombreYSeBuscanPorId()
        {
            DataTable lBancos = new TmspListaDeSeleccionBancos().Buscar();
            DataTable lTipos = new TmspListaDeSeleccionTiposCuentasBancarias().Buscar();

            // Rows come in name order, Austral before Norte, not in id order.
            Assert.Equal("2,Austral;1,Norte", Filas(lBancos));
            Assert.Equal("2,Ahorro;1,Cheques", Filas(lTipos));
            // Find works because Buscar set the primary key.
            Assert.Equal("Norte", lBancos.Rows.Find(1)["NOMBRE"]);
            Assert.Equal("Cheques", lTipos.Rows.Find(1)["NOMBRE"]);
        }
    }
}
