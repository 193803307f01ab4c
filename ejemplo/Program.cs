/*
 * Prints the bank and account-type pick lists, then runs a bank position query and prints its
 * breakdown and totals tables. The globals, above all SesionBD, are set first, because the
 * persistence object reads the session when it is constructed and the lists read it when they
 * search. When arguments are given they set the query and are saved as the favourite, so a later
 * run with no arguments repeats them. Otherwise the saved favourite, or a blank query, is used.
 */
using BrilalinComun;
using DrabeRia;
using System;
using System.Data;

namespace Ejemplo
{
    /// <summary>
    /// The host application's part: arguments final date and currency id, then optionally
    /// "banco ID" or "tipo ID"; with none it runs the saved favourite.
    /// </summary>
    class Program
    {
        static void Main(string[] AArgs)
        {
            TmspStrgyVarGlobales lGlobales = TmspStrgyVarGlobales.GetInstancia();
            lGlobales.Sistema = "DrabeRia";
            lGlobales.Usuario.Nombre = Environment.UserName;
            // Must be set before the persistence object below is created, since TmspPersConsulta
            // copies SesionBD into FSesionBD as it is constructed.
            lGlobales.SesionBD = new TmspSesionBD("Host=localhost;Port=5433;Username=postgres;Database=postgres");
            try
            {
                Imprimir(new TmspListaDeSeleccionBancos().Buscar());
                Imprimir(new TmspListaDeSeleccionTiposCuentasBancarias().Buscar());

                TmspPersConsBancosPosicion lPers = new TmspPersConsBancosPosicion();
                // CargarFavorita gives null when nothing is saved, and the as-cast gives null for
                // another query type; either way a fresh query is used.
                TmspConsBancosPosicion lConsulta = lPers.CargarFavorita() as TmspConsBancosPosicion ?? new TmspConsBancosPosicion();
                if (AArgs.Length > 0)
                {
                    lConsulta.FechaFinal = DateTime.Parse(AArgs[0]);
                    lConsulta.MonedaId = int.Parse(AArgs[1]);
                    // The filter needs both a kind and an id, so it is on only with four or more
                    // arguments; with three, the third is ignored.
                    lConsulta.FiltrarConsulta = AArgs.Length > 3;
                    if (lConsulta.FiltrarConsulta)
                    {
                        // Any word but "banco", such as "tipo", picks the account-type filter.
                        lConsulta.TipoFiltro = AArgs[2] == "banco"
                            ? TmspConsBancosPosicion.TmspFiltroConsulta.fltrcnsltBanco
                            : TmspConsBancosPosicion.TmspFiltroConsulta.fltrcnsltTipoCuenta;
                        lConsulta.IdFiltro = int.Parse(AArgs[3]);
                    }
                    lPers.GuardarFavorita(lConsulta);
                }
                lPers.ObtenerDatos(lConsulta);
                Imprimir(lConsulta.TblDesglose);
                Imprimir(lConsulta.TblTotales);
            }
            catch (TmspException e)
            {
                // Only TmspException is caught here; its Message is the reworded text once Texto
                // is set.
                Console.WriteLine(e.Message);
            }
        }

        static void Imprimir(DataTable ATabla)
        {
            // Values are formatted in the current culture, and a blank line follows each table.
            foreach (DataRow r in ATabla.Rows)
                Console.WriteLine(string.Join(" | ", r.ItemArray));
            Console.WriteLine();
        }
    }
}
