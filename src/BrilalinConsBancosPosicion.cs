/*
 * Holds the settings and results of a query on the position of bank accounts in one currency,
 * provides pick lists for banks and bank account types, and loads and fills that query. The query
 * object carries the cut-off date, currency and an optional filter by bank or by account type. The
 * persistence class saves and restores those settings per user, and ObtenerDatos fills two tables:
 * a breakdown per account and a single totals row. The result tables carry XmlIgnore, so they are
 * left out of XML serialization and must be rebuilt by calling ObtenerDatos after loading.
 */
using BrilalinComun;
using System;
using System.Data;
using System.Text;
using System.Xml.Serialization;

namespace DrabeRia
{
    #region Consulta
    /// <summary>
    /// Query parameters plus the two result tables that ObtenerDatos replaces on every run.
    /// </summary>
    [Serializable]
    public class TmspConsBancosPosicion : ImspConsulta 
    {
        #region Constructores
        public TmspConsBancosPosicion()
        {
            // Runs the same reset as Inicializar, so a new instance starts with the bank filter
            // off and an empty Guid.
            Inicializar();
        }
        #endregion

        #region Metodos Publicos
        /// <summary>
        /// Resets only the parameters; TblTotales and TblDesglose keep whatever they held.
        /// </summary>
        public void Inicializar()
        {
            FechaFinal = DateTime.MinValue;
            FiltrarConsulta = false;
            Id = Guid.Empty;
            IdFiltro = 0;
            MonedaId = 0;
            NombreConsultaFavorita = string.Empty;
            NombreFiltro = string.Empty;
            // Bank is the default filter kind, but no filter is applied until FiltrarConsulta is
            // true.
            TipoFiltro = TmspFiltroConsulta.fltrcnsltBanco;
        }

        #endregion

        #region Propiedades
        public Guid Id { get; set; }
        public DateTime FechaFinal { get; set; }
        public bool FiltrarConsulta { get; set; }
        public string NombreFiltro { get; set; }
        /// <summary>
        /// Id of the bank or account type, bound to V_ELEMENTO_ID only when FiltrarConsulta is
        /// true.
        /// </summary>
        public int IdFiltro { get; set; }
        public int MonedaId { get; set; }
        public TmspFiltroConsulta TipoFiltro { get; set; }

        public string NombreConsultaFavorita { get; set; }

        /// <summary>
        /// XmlIgnore keeps the result tables out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public DataTable TblTotales { get; set; }

        [XmlIgnore]
        public DataTable TblDesglose { get; set; }
        #endregion

        /// <summary>
        /// Selects which account column IdFiltro is compared against: BANCO_ID or TIPO_CTABAN_ID.
        /// </summary>
        public enum TmspFiltroConsulta
        {
            fltrcnsltBanco,
            fltrcnsltTipoCuenta
        }
    }
    #endregion

    #region Listas de Selección
    public class TmspListaDeSeleccionBancos : TmspListaDeSeleccion
    {
        public TmspListaDeSeleccionBancos()
        {
            // Lists every bank by name, with BANCO_ID as the key of the chosen item.
            FQueryBusqueda = @"SELECT BANCO_ID, NOMBRE FROM BANCOS ORDER BY NOMBRE";
            FLlavePrimaria = @"BANCO_ID";
        }
    }

    public class TmspListaDeSeleccionTiposCuentasBancarias : TmspListaDeSeleccion
    {
        public TmspListaDeSeleccionTiposCuentasBancarias()
        {
            // Same pattern for account types, keyed by TIPO_CTABAN_ID.
            FQueryBusqueda = @"SELECT TIPO_CTABAN_ID, NOMBRE FROM TIPOS_CTAS_BAN ORDER BY NOMBRE";
            FLlavePrimaria = @"TIPO_CTABAN_ID";
        }
    }
    #endregion

    #region Persistencias
    public class TmspPersConsBancosPosicion: TmspPersConsulta
    {
        #region Overrides
        protected override ImspConsulta Recuperar()
        {
            return FPersValorSerializado.Recuperar<TmspConsBancosPosicion>();
        }

        protected override void GuardarSerializado(ImspConsulta AConsulta)
        {
            FPersValorSerializado.Guardar(AConsulta as TmspConsBancosPosicion);
        }

        public override void ObtenerDatos(ImspConsulta AConsBancosPosicion)
        {
            TmspConsBancosPosicion lConBancosPosicion = AConsBancosPosicion as TmspConsBancosPosicion;

            // Results are cleared before the rebuild.
            lConBancosPosicion.TblDesglose = null;
            lConBancosPosicion.TblTotales = null;
            DataTable lTblTotales = new DataTable();
            DataTable lTblDesglose = new DataTable();
            DataColumn lCol;

            lCol = new DataColumn("SALDO_TOTAL", typeof(decimal));
            lTblTotales.Columns.Add(lCol);
            lCol = new DataColumn("SALDO_DISP", typeof(decimal));
            lTblTotales.Columns.Add(lCol);
            lCol = new DataColumn("TOTAL_DEPOSITOS_TRAN", typeof(decimal));
            lTblTotales.Columns.Add(lCol);
            lCol = new DataColumn("TOTAL_RETIROS_TRAN", typeof(decimal));
            lTblTotales.Columns.Add(lCol);
            lCol = new DataColumn("NUMERO_CUENTAS", typeof(int));
            lTblTotales.Columns.Add(lCol);
            // The totals table always holds exactly one row, seeded with zeros, which the loop
            // below adds to.
            lTblTotales.Rows.Add(0.00M, 0.00M, 0.00M, 0.00M, 0);

            lCol = new DataColumn("CUENTA_BAN_NOMBRE", typeof(string));
            lTblDesglose.Columns.Add(lCol);
            lCol = new DataColumn("SALDO_TOTAL", typeof(decimal));
            lTblDesglose.Columns.Add(lCol);
            lCol = new DataColumn("SALDO_DISP", typeof(decimal));
            lTblDesglose.Columns.Add(lCol);
            lCol = new DataColumn("DEPOSITOS_TRAN", typeof(decimal));
            lTblDesglose.Columns.Add(lCol);
            lCol = new DataColumn("RETIROS_TRAN", typeof(decimal));
            lTblDesglose.Columns.Add(lCol);
            try
            {
                // A local transaction wraps the query; it is committed on success or rolled back
                // in the catch.
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.trnLocal, false);
                FSesionBD.StartTransaction(this);

                var lLineas = new StringBuilder();
                lLineas.AppendLine(@"SELECT A.NOMBRE AS CUENTA_BAN_NOMBRE, B.SALDO AS SALDO_TOTAL, B.SALDO_DISP,");
                lLineas.AppendLine(@"B.DEPOSITOS_TRAN, B.RETIROS_TRAN ");
                lLineas.AppendLine(@"FROM CUENTAS_BANCARIAS A ");
                lLineas.AppendLine(@"LEFT JOIN");
                // The LEFT JOIN keeps every account in the currency even if the balance function
                // returns no row for it, in which case its balance columns are null.
                lLineas.AppendLine(@"CALC_SALDO_CTABAN(A.CUENTA_BAN_ID, @V_FECHA, @V_CALC_DISP) B ");
                lLineas.AppendLine(@"ON A.CUENTA_BAN_ID = B.CUENTA_BAN_ID ");
                lLineas.AppendLine(@"WHERE A.MONEDA_ID = @V_MONEDA_ID ");

                // If TipoFiltro matches neither enum value, no clause is added, yet V_ELEMENTO_ID
                // is still bound below.
                if (lConBancosPosicion.FiltrarConsulta)
                {
                    if (lConBancosPosicion.TipoFiltro == TmspConsBancosPosicion.TmspFiltroConsulta.fltrcnsltBanco)
                        lLineas.AppendLine(@"AND A.BANCO_ID = @V_ELEMENTO_ID ");
                    else if (lConBancosPosicion.TipoFiltro == TmspConsBancosPosicion.TmspFiltroConsulta.fltrcnsltTipoCuenta)
                        lLineas.AppendLine(@"AND A.TIPO_CTABAN_ID = @V_ELEMENTO_ID ");
                }

                lLineas.AppendLine("ORDER BY A.NOMBRE ");
                FSesionBD.SetQuery(lLineas.ToString());

                FSesionBD.SetQueryParam("V_FECHA", lConBancosPosicion.FechaFinal);
                FSesionBD.SetQueryParam("V_MONEDA_ID", lConBancosPosicion.MonedaId);
                FSesionBD.SetQueryParam("V_CALC_DISP", "S");
                if (lConBancosPosicion.FiltrarConsulta)
                {
                    FSesionBD.SetQueryParam("V_ELEMENTO_ID", lConBancosPosicion.IdFiltro);
                }

                // The raw query result sits in TblDesglose only until the filtered table replaces
                // it.
                lConBancosPosicion.TblDesglose = FSesionBD.EjecutarQueryVista();
                foreach (DataRow r in lConBancosPosicion.TblDesglose.Rows)
                {
                    // An account is kept when either balance is nonzero. For example, total 0 and
                    // available 0 drops the row even if its deposits are 500.
                    if (r["SALDO_TOTAL"].ToString().OpcStrToDecimal() != 0 ||
                        r["SALDO_DISP"].ToString().OpcStrToDecimal() != 0)
                    {
                        lTblDesglose.Rows.Add(r["CUENTA_BAN_NOMBRE"].ToString(),
                            r["SALDO_TOTAL"].ToString().OpcStrToDecimal(),
                            r["SALDO_DISP"].ToString().OpcStrToDecimal(),
                            r["DEPOSITOS_TRAN"].ToString().OpcStrToDecimal(),
                            r["RETIROS_TRAN"].ToString().OpcStrToDecimal());
                        // Each kept row's values are added to the single totals row by reading the
                        // current value back as a decimal.
                        lTblTotales.Rows[0]["SALDO_TOTAL"] =
                            lTblTotales.Rows[0]["SALDO_TOTAL"].ToString().OpcStrToDecimal()
                            + r["SALDO_TOTAL"].ToString().OpcStrToDecimal();
                        lTblTotales.Rows[0]["SALDO_DISP"] =
                            lTblTotales.Rows[0]["SALDO_DISP"].ToString().OpcStrToDecimal()
                            + r["SALDO_DISP"].ToString().OpcStrToDecimal();
                        lTblTotales.Rows[0]["TOTAL_DEPOSITOS_TRAN"] =
                            lTblTotales.Rows[0]["TOTAL_DEPOSITOS_TRAN"].ToString().OpcStrToDecimal()
                            + r["DEPOSITOS_TRAN"].ToString().OpcStrToDecimal();
                        lTblTotales.Rows[0]["TOTAL_RETIROS_TRAN"] =
                            lTblTotales.Rows[0]["TOTAL_RETIROS_TRAN"].ToString().OpcStrToDecimal()
                            + r["RETIROS_TRAN"].ToString().OpcStrToDecimal();
                    }
                }
                // Totals are judged on the sums. For example, accounts at 100 and -100 give a
                // total of 0; if the available sums also cancel, TblTotales becomes an empty table
                // with no columns, while TblDesglose still lists both accounts.
                if (lTblTotales.Rows[0]["SALDO_TOTAL"].ToString().OpcStrToDecimal() == 0
                    && lTblTotales.Rows[0]["SALDO_DISP"].ToString().OpcStrToDecimal() == 0)
                {
                    lConBancosPosicion.TblTotales = new DataTable();
                }
                else
                {
                    // Counts only the accounts kept in the breakdown, not every account the query
                    // returned.
                    lTblTotales.Rows[0]["NUMERO_CUENTAS"] = lTblDesglose.Rows.Count;
                    lConBancosPosicion.TblTotales = lTblTotales;
                }
                lConBancosPosicion.TblDesglose = lTblDesglose;

                FSesionBD.CommitTransaction(this);
            }
            catch (TmspException e)
            {
                // Undoes the transaction and records the error under the action "generar". The
                // bare throw then rethrows the exception with its original stack.
                FSesionBD.RollbackTransaction(this);
                RedactarError(e, "generar");
                throw;
            }
        }

        public override string GetLlaveRegistry()
        {
            // For example, with system S and user U this yields \S\U\Consultas\BancosPosicion, so
            // saved settings are kept per system and per user.
            return @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema +
                @"\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\BancosPosicion";
        }

        protected override string GetNombreValorRegistry()
        {
            // Settings are stored under the single value name "default" within that key.
            return "default";
        }
        #endregion
    }
    #endregion
}
