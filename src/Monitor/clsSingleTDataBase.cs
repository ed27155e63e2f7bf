#define Debug

using System;


namespace Monitor
{
    /// <summary>
    /// Holds one shared database connection object for the whole process, built from registry
    /// settings on first use.
    /// </summary>
    public sealed class clsSingleTDataBase
    {
        private static volatile intDatabase _Instance;
        private static object syncRoot = new Object();

        private clsSingleTDataBase()
        {
        }

        public static intDatabase Instance()
        {
            // controle de segurança em threads
            if (_Instance == null)
            {
                intDatabase varNewInstance = funcNewInstance();

                lock (syncRoot)
                {
                    if (_Instance == null)
                    {
                        _Instance = varNewInstance;
                    }
                }
            }
            return _Instance;
        }

        /// <summary>
        /// A new database object, not shared, built from the registry settings.
        /// </summary>
        public static intDatabase funcNewInstance()
        {
            clsRijndaelSimple Encript = new clsRijndaelSimple();

            // identifica qual banco de dados está ativo. criar classe toda nova.
            string DbaType = clsFunction.funcGetRegisterValue("DbaType");
            if (string.IsNullOrEmpty(DbaType))
            {
                // No saved type defaults to SQLite; the type is upper-cased before it is
                // passed to the factory.
                DbaType = "SQLLITE";
            }
            DbaType = DbaType.ToUpper();

            string DbaName = clsFunction.funcGetRegisterValue("DbaName");
            if (string.IsNullOrEmpty(DbaName))
            {
                DbaName = "SQLLITE";
            }

            // Funcao chamada no primeiro processo, ou apos abertura de app
            string StringConnection = clsFunction.funcGetRegisterValue("DbaConStr");
            if (string.IsNullOrEmpty(StringConnection))
            {
                StringConnection = "";
            }

            // Descriptografa a chave salva
            if (!String.IsNullOrEmpty(StringConnection))
            {
                // The registry holds the connection string encrypted; an empty one is passed
                // on without decrypting.
                StringConnection = Encript.funcDecrypt(StringConnection);
            }

            // criacao de objeto Nova vrs
            clsDbaFactory DatabaseFactory = new clsDbaFactory();

            // instancia objeto
            return DatabaseFactory.funcGetClass(DbaType, StringConnection, DbaName);
        }

        /// <summary>
        /// Closes the current connection and clears it, so the next Instance call reads the
        /// registry settings again; a close error is rethrown and the instance is kept.
        /// </summary>
        public static void Reset()
        {
            lock (syncRoot)
            {
                try
                {
                    _Instance?.funcCloseAsync();
                }
                catch (Exception)
                {
                    throw;
                }
                _Instance = null;
            }
        }
    }
}
