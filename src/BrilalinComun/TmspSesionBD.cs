/*
 * Wraps one Npgsql connection that holds at most one transaction at a time, owned by the object
 * that started it, plus the single command that SetQuery builds and EjecutarQueryVista runs into a
 * DataTable. A command joins a transaction only if SetQuery runs after StartTransaction. Npgsql
 * errors are rethrown as TmspException. The pick lists run their search through the global session
 * and key the result by id.
 */
using Npgsql;
using System;
using System.Data;

namespace BrilalinComun
{
    #region Sesion
    /// <summary>
    /// One PostgreSQL connection, its open transaction and the command being built.
    /// </summary>
    public class TmspSesionBD
    {
        private readonly NpgsqlConnection FConexion;
        private NpgsqlTransaction FTransaccion;
        private object FDueno;
        private bool FSoloLectura;
        private NpgsqlCommand FComando;

        public TmspSesionBD(string ACadenaConexion)
        {
            FConexion = new NpgsqlConnection(ACadenaConexion);
        }

        public void SetTransactionType(TmspCommon.TmspTransactionType ATipo, bool ASoloLectura)
        {
            // The type argument is not stored; the flag applies to the next transaction
            // StartTransaction opens.
            FSoloLectura = ASoloLectura;
        }

        public void StartTransaction(object ADueno)
        {
            // A nested StartTransaction neither opens a second transaction nor takes over
            // ownership.
            if (FTransaccion != null)
                return;
            Ejecutar(() =>
            {
                Abrir();
                FTransaccion = FConexion.BeginTransaction();
                FDueno = ADueno;
                // PostgreSQL accepts SET TRANSACTION only before the transaction's first query, so
                // it runs right after BeginTransaction.
                if (FSoloLectura)
                    new NpgsqlCommand("SET TRANSACTION READ ONLY", FConexion, FTransaccion).ExecuteNonQuery();
            });
        }

        public void CommitTransaction(object ADueno)
        {
            Terminar(ADueno, t => t.Commit());
        }

        public void RollbackTransaction(object ADueno)
        {
            Terminar(ADueno, t => t.Rollback());
        }

        public void SetQuery(string AQuery)
        {
            // Binds whatever transaction is open now, or none; each call also starts with no
            // parameters.
            FComando = new NpgsqlCommand(AQuery, FConexion, FTransaccion);
        }

        public void SetQueryParam(string ANombre, object AValor)
        {
            FComando.Parameters.AddWithValue(ANombre, AValor);
        }

        public DataTable EjecutarQueryVista()
        {
            DataTable lTabla = new DataTable();
            // A DataAdapter opens a closed connection for Fill and closes it again, so queries
            // also run without a transaction.
            Ejecutar(() => new NpgsqlDataAdapter(FComando).Fill(lTabla));
            return lTabla;
        }

        private void Abrir()
        {
            if (FConexion.State == ConnectionState.Closed)
                FConexion.Open();
        }

        private void Terminar(object ADueno, Action<NpgsqlTransaction> AFin)
        {
            NpgsqlTransaction lTransaccion = FTransaccion;
            // A caller that did not start the transaction, or a call with none open, does nothing.
            if (lTransaccion == null || FDueno != ADueno)
                return;
            // Cleared before committing or rolling back, so even if that call throws, the next
            // StartTransaction opens a new transaction.
            FTransaccion = null;
            Ejecutar(() => AFin(lTransaccion));
        }

        private static void Ejecutar(Action AAccion)
        {
            try
            {
                AAccion();
            }
            catch (NpgsqlException e)
            {
                throw new TmspException(e);
            }
        }
    }
    #endregion

    #region Listas de seleccion
    /// <summary>
    /// The rows a user picks from, found again by their primary key with Rows.Find(id).
    /// </summary>
    public abstract class TmspListaDeSeleccion
    {
        protected string FQueryBusqueda;
        protected string FLlavePrimaria;

        public DataTable Buscar()
        {
            TmspSesionBD lSesionBD = TmspStrgyVarGlobales.GetInstancia().SesionBD;
            lSesionBD.SetQuery(FQueryBusqueda);
            DataTable lTabla = lSesionBD.EjecutarQueryVista();
            // Setting the key needs unique values in that column, and Rows.Find(id) works only
            // after it.
            lTabla.PrimaryKey = new[] { lTabla.Columns[FLlavePrimaria] };
            return lTabla;
        }
    }
    #endregion
}
