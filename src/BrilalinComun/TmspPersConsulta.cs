/*
 * Gives each query kind a common way to save and load its favourite settings and to fetch its
 * data. The subclass supplies the registry key, the value name, the serialization and the query
 * itself. Saving or loading first builds a TmspPersValorSerializado from that key and value name,
 * then hands over to the abstract step. TmspPersValorSerializado keeps the value as XmlSerializer
 * text in the current user's registry and returns default(T) when nothing is stored.
 */
using Microsoft.Win32;
using System.IO;
using System.Xml.Serialization;

namespace BrilalinComun
{
    #region Persistencias
    /// <summary>
    /// Saves, loads and runs one kind of query; the favourite is kept in the registry.
    /// </summary>
    public abstract class TmspPersConsulta
    {
        /// <summary>
        /// Read once at construction, so the global session must already be set; a later change of
        /// SesionBD does not reach an existing object.
        /// </summary>
        protected TmspSesionBD FSesionBD = TmspStrgyVarGlobales.GetInstancia().SesionBD;
        protected TmspPersValorSerializado FPersValorSerializado;

        public void GuardarFavorita(ImspConsulta AConsulta)
        {
            CrearPersValorSerializado();
            GuardarSerializado(AConsulta);
        }

        public ImspConsulta CargarFavorita()
        {
            CrearPersValorSerializado();
            return Recuperar();
        }

        /// <summary>
        /// Rebuilt on every save and load, so the subclass is asked for key and value name each
        /// time.
        /// </summary>
        private void CrearPersValorSerializado()
        {
            FPersValorSerializado = new TmspPersValorSerializado(GetLlaveRegistry(), GetNombreValorRegistry());
        }

        /// <summary>
        /// Message returns Texto once it is set, so the new text wraps the driver's message: with
        /// AAccion "generar" it reads "No se pudo generar la consulta: " followed by the original.
        /// </summary>
        protected void RedactarError(TmspException AError, string AAccion)
        {
            AError.Texto = "No se pudo " + AAccion + " la consulta: " + AError.Message;
        }

        protected abstract ImspConsulta Recuperar();
        protected abstract void GuardarSerializado(ImspConsulta AConsulta);
        public abstract void ObtenerDatos(ImspConsulta AConsulta);
        public abstract string GetLlaveRegistry();
        protected abstract string GetNombreValorRegistry();
    }

    /// <summary>
    /// A value's XmlSerializer text, as a string value under HKEY_CURRENT_USER\Software\Brilalin.
    /// </summary>
    public class TmspPersValorSerializado
    {
        private readonly string FLlave;
        private readonly string FNombreValor;

        public TmspPersValorSerializado(string ALlave, string ANombreValor)
        {
            // No separator is added, so ALlave must begin with a backslash: "\Cons" gives
            // Software\Brilalin\Cons.
            FLlave = @"Software\Brilalin" + ALlave;
            FNombreValor = ANombreValor;
        }

        public void Guardar<T>(T AValor)
        {
            StringWriter lTexto = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(lTexto, AValor);
            using (RegistryKey lLlave = Registry.CurrentUser.CreateSubKey(FLlave))
                lLlave.SetValue(FNombreValor, lTexto.ToString());
        }

        public T Recuperar<T>()
        {
            using (RegistryKey lLlave = Registry.CurrentUser.OpenSubKey(FLlave))
            {
                // A missing key makes lLlave null, and a missing or non-string value gives null
                // here; both end in default(T).
                string lTexto = lLlave?.GetValue(FNombreValor) as string;
                if (lTexto == null)
                    return default(T);
                return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(lTexto));
            }
        }
    }
    #endregion
}
