using System;

namespace BrilalinComun
{
    #region Tipos comunes
    /// <summary>
    /// The settings of a query, saved and loaded by its TmspPersConsulta.
    /// </summary>
    public interface ImspConsulta
    {
    }

    public static class TmspCommon
    {
        public enum TmspTransactionType
        {
            trnLocal
        }
    }

    /// <summary>
    /// Every database error becomes one of these, with the original as InnerException.
    /// </summary>
    public class TmspException : Exception
    {
        public TmspException(Exception AError) : base(AError.Message, AError)
        {
        }

        public string Texto { get; set; }

        public override string Message => Texto ?? base.Message;
    }

    public static class TmspConversiones
    {
        /// <summary>
        /// An empty or unparsable string, such as a DBNull's, gives 0.
        /// </summary>
        public static decimal OpcStrToDecimal(this string AValor)
        {
            decimal lValor;
            return decimal.TryParse(AValor, out lValor) ? lValor : 0;
        }
    }
    #endregion

    #region Variables globales
    public class TmspUsuario
    {
        public string Nombre { get; set; }
    }

    /// <summary>
    /// Set once by the host application.
    /// </summary>
    public class TmspStrgyVarGlobales
    {
        private static readonly TmspStrgyVarGlobales FInstancia = new TmspStrgyVarGlobales();

        public static TmspStrgyVarGlobales GetInstancia()
        {
            return FInstancia;
        }

        public string Sistema { get; set; }
        public TmspUsuario Usuario { get; set; } = new TmspUsuario();
        public TmspSesionBD SesionBD { get; set; }
    }
    #endregion
}
