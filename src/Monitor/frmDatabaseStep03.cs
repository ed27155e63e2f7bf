/*
 * Runs the third step of a database setup: the form fills its fields from the saved configuration,
 * changes its layout for Oracle (SID instead of a database name, no create or recreate options)
 * and tests the connection when asked. A test can also drop, create or offer to create the
 * database, and it puts "TESTED" in the test button's Tag only when no error or warning came back.
 * funcValidate checks the required fields and that mark, and the getters return the field values
 * to the caller. funcLoadDataAsync must run first, because it sets the database type that the test
 * and the validation branch on.
 */
using System;
using System.Windows.Forms;


namespace Monitor
{
    /// <summary>
    /// Description of frmDatabaseStep03.
    /// </summary>
    /// 
    public partial class frmDatabaseStep03 : Form
    {
        #region Atributos

        /// <summary>
        /// Database type and its derived texts, set by funcLoadDataAsync; until then varDbaType is
        /// empty, so the test and validation take the non-Oracle branches.
        /// </summary>
        private string varDbaType        = String.Empty;
        private string varDbaDescrpt     = String.Empty;
        private string varDbaArticle     = String.Empty;

        #endregion Atributos

        #region Construtor

        public frmDatabaseStep03()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
        }

        #endregion Construtor

        #region Metodos Evento

        /// <summary>
        /// Fills every field from the stored Configuration, then shows or hides controls for the
        /// given type; it is async void, so callers cannot await it and the fields fill in after
        /// the configuration read completes.
        /// </summary>
        public async void funcLoadDataAsync(string pDbaType)
        {
            clsSecurity  varclsSecurity  = new clsSecurity();

            clsDataConfig varclsDataConfig = new clsDataConfig();

            Configuration varConfiguration = await varclsDataConfig.funcGetItemByKeyAsync();

            this.txDbaServer.Text   = varConfiguration.DbaServer   ;
            this.txDbaService.Text  = varConfiguration.DbaService  ;
            this.txDbaPort.Text     = varConfiguration.DbaPort     ;
            if (String.IsNullOrEmpty(this.txDbaPort.Text))
            {
                // An empty stored port or user falls back to the per-type default from
                // clsDataGeral; a stored value is kept as is.
                this.txDbaPort.Text = clsDataGeral.funcGetDbaPort(pDbaType);
            }
            this.txDbaUserId.Text   = varConfiguration.DbaUserId   ;
            if (String.IsNullOrEmpty(this.txDbaUserId.Text))
            {
                this.txDbaUserId.Text = clsDataGeral.funcGetDbaUserId(pDbaType);
            }
            // The password is stored encrypted and decrypted here, so the text box and
            // funcGetDbaPassword hold it in plain text.
            this.txDbaPassword.Text = varclsSecurity.funcDecryptSymetric(varConfiguration.DbaPassword);
            this.txDbaName.Text     = varConfiguration.DbaName     ;
            if (String.IsNullOrEmpty(this.txDbaName.Text))
            {
                // With no stored name, a fixed default database name is proposed.
                this.txDbaName.Text = "fiscal_io_monitor";
            }
            this.ckDbaCreate.Checked= clsFunction.funcConvStrToBool(varConfiguration.DbaCreate);
            this.txDbaConStr.Text   = varConfiguration.DbaConStr   ;

            this.varDbaType = pDbaType;
            this.varDbaDescrpt = clsDataGeral.funcGetDbaDescrpt(pDbaType);
            this.varDbaArticle = clsDataGeral.funcGetDbaArticle(pDbaType);

            // The template is written again before the replace, so calling this method a second
            // time still finds the ##DBADESC## placeholder.
            this.lbTitle.Text = "Passo 03) Conexão com o software de banco de dados [ ##DBADESC## ]";
            
            this.lbTitle.Text = this.lbTitle.Text.Replace("##DBADESC##", this.varDbaDescrpt);

            //--------------------------------------------------------------------------------------------------------
            // Caso o Sistema seja carregado sem privilégios administrativos os itens abaixo são ocultados da tela
            //--------------------------------------------------------------------------------------------------------
            ckDbaRecreate.Checked = false;
            // Recreate always starts unchecked on each load and is only offered to an
            // administrator; when hidden it stays unchecked, so the test never drops a database.
            if (clsFunction.IsAdmin == true)
            {
                ckDbaRecreate.Visible = true;
            }
            else
            {
                ckDbaRecreate.Visible = false;
            }

            // The type is compared exactly and case-sensitively against "ORACLE"; any other value
            // gets the database-name layout.
            if (pDbaType.Equals("ORACLE") == true)
            {
                this.ckDbaCreate.Visible   
                = this.ckDbaRecreate.Visible = false; 
                this.lbDbaNote01.Visible
                = this.lbDbaNote02.Visible = true; 
                // For Oracle the second note is replaced with a reminder that the tablespace must
                // already exist, since the test skips the create and drop steps for this type.
                this.lbDbaNote02.Text = "O Banco de Dados (TableSpace) já deve ter sido criado no Oracle.";
                this.lbDbaService.Visible 
                = this.txDbaService.Visible = true;
                this.lbDbaName.Visible
                = this.txDbaName.Visible = false;
                // Right-aligns the SID label with the database-name label it takes the place of, 3
                // pixels short of its right edge; with the designer sizes, 19 + 103 - 34 - 3 = 85.
                // The SID box then moves to the name box's column.
                this.lbDbaService.Left
                = this.lbDbaName.Left + this.lbDbaName.Width - this.lbDbaService.Width - 3;
                this.txDbaService.Left = this.txDbaName.Left;
            }
            else
            {
                this.lbDbaService.Visible
                = this.txDbaService.Visible = false;
                this.lbDbaName.Visible
                = this.txDbaName.Visible = true;
            }

        }

        /// <summary>
        /// Shows the second note only while the create option is checked.
        /// </summary>
        private void ckbCreateDba_CheckedChanged(object sender, EventArgs e)
        {
            if (ckDbaCreate.Checked == true)
            {
                lbDbaNote02.Visible = true;
            }
            else
            {
                lbDbaNote02.Visible = false;
            }
        }

        /// <summary>
        /// Builds a connection string from the fields, opens it and, for types other than Oracle,
        /// checks the database, drops it and creates it as the options ask. All messages gather in
        /// one clsReturn, and the outcome decides the Tag that funcValidate reads.
        /// </summary>
        private async void btDbaTest_Click(object sender, EventArgs e)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            string varDbaStrCon = String.Empty;

            // Only Oracle passes the SID into the connection string; for other types the database
            // name goes to the factory on its own instead.
            if (this.varDbaType.Equals("ORACLE") == true)
            {
                varDbaStrCon = clsDataGeral.funcGetDbaStrCon(this.varDbaType, this.txDbaServer.Text, this.txDbaService.Text, this.txDbaPort.Text, this.txDbaUserId.Text, this.txDbaPassword.Text, "", this.txDbaConStr.Text);
            }
            else
            {
                varDbaStrCon = clsDataGeral.funcGetDbaStrCon  (this.varDbaType, this.txDbaServer.Text, "", this.txDbaPort.Text, this.txDbaUserId.Text, this.txDbaPassword.Text, "", this.txDbaConStr.Text);
            }

            Cursor.Current = Cursors.WaitCursor;

            // The button is disabled while the awaits run, so a second click cannot start another
            // test; finally restores it even when an exception is thrown.
            btDbaTest.Text    = "Testando ...";
            btDbaTest.Enabled = false;

            try
            {
                clsDbaFactory varclsDbaFactory = new clsDbaFactory();

                intDatabase varclsDatabase = varclsDbaFactory.funcGetClass(this.varDbaType, varDbaStrCon, this.txDbaName.Text);

                clsReturn varclsReturn = await varclsDatabase.funcOpenAsync();

                varclsReturnFunc.AddRange(varclsReturn.Messages);

                if (varclsReturnFunc.HasError == false)
                {
                    if (this.varDbaType.Equals("ORACLE") == false)
                    {
                        // Runs only after a successful open; any open error skips every existence,
                        // drop and create step.
                        bool varExistDba = await varclsDatabase.funcIsDbaExistAsync();

                        if (varExistDba == true && this.ckDbaRecreate.Checked == true)
                        {
                            clsReturn varclsReturnDelete = await varclsDatabase.funcDeleteDataBaseAsync();

                            varclsReturnFunc.AddRange(varclsReturnDelete.Messages);
                            
                            // Treated as absent from here on when the delete succeeds, so the
                            // create branch below runs right after the delete.
                            varExistDba = varclsReturnDelete.HasError;
                        }

                        // A drop that failed leaves the flag true, so no create is attempted on
                        // top of the existing database.
                        if (varExistDba == false)
                        {
                            if (ckDbaCreate.Checked == true)
                            { 
                                clsReturn varclsReturnCreateBd = await varclsDatabase.funcCreateDataBaseAsync();
                                
                                varclsReturnFunc.AddRange(varclsReturnCreateBd.Messages);
                            }
                            else
                            {
                                // Without the create option the user is asked instead; answering
                                // No adds a warning, which later clears the Tag, so the step
                                // cannot pass even though the connection worked.
                                DialogResult varQuestionCreateBd = 
                                MessageBox.Show("Conexão realizada, porém o banco [ " + this.txDbaName.Text + " ] não existe!"
                                + Environment.NewLine
                                + Environment.NewLine
                                + "DESEJA CRIAR O BANCO DE DADOS ?",
                                "Pergunta",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question);
                                if (varQuestionCreateBd.Equals(DialogResult.Yes) == true)
                                {
                                    clsReturn varclsReturnCreateBd = await varclsDatabase.funcCreateDataBaseAsync();

                                    varclsReturnFunc.AddRange(varclsReturnCreateBd.Messages);
                                }
                                else
                                if (varQuestionCreateBd.Equals(DialogResult.No) == true)
                                {
                                    varclsReturnFunc.AddMessage(new clsMessage("W", "999", "O teste de conexão com sucesso, porém o banco [ " + this.txDbaName.Text + " ] não existe!"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { 
                // The exception message is put at position 0 so it appears ahead of messages
                // gathered earlier.
                varclsReturnFunc.AddMessage(0, new clsMessage("E", "999", ex.Message, ex));
            }
            finally
            {
                Cursor.Current = Cursors.Default;

                btDbaTest.Text = "&Testar conexão ...";
                btDbaTest.Enabled = true;
            }

            if (varclsReturnFunc.HasError == true)
            {
                // Also put at position 0, after any exception message, so this general failure
                // line is shown first.
                varclsReturnFunc.AddMessage(0, new clsMessage("E", "999", "O teste de conexão falhou. Por favor, revise os parâmetros cadastrados para conexão."));
            }

            // A warning alone also counts as not tested: the Tag is cleared and the messages are
            // shown in frmMensagem, which is disposed after its modal dialog closes.
            if (varclsReturnFunc.HasError == true || varclsReturnFunc.HasWarning == true)
            {
                this.btDbaTest.Tag = String.Empty;

                frmMensagem varfrmMensagem = new frmMensagem(varclsReturnFunc);

                varfrmMensagem.ShowDialog(this);
                    
                varfrmMensagem.Dispose();
            }
            else
            {
                this.btDbaTest.Tag = "TESTED";

                MessageBox.Show(this, "Conexão realizada com sucesso.", "Resultado do Teste de Conexão", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion Metodos Evento

        #region Methodos Publicos

        /// <summary>
        /// Gathers every missing item into one message, each on its own line, instead of stopping
        /// at the first one; the SID is required only for Oracle and the database name only for
        /// other types. It returns false after showing the list.
        /// </summary>
        public bool funcValidate()
        {
            string varRetorno = String.Empty;

            if (String.IsNullOrEmpty(this.txDbaServer.Text) == true)
            {
                varRetorno = varRetorno + Environment.NewLine + "--> O Nome do servidor não foi informado !!!";
            }

            if (String.IsNullOrEmpty(this.txDbaPort.Text) == true)
            {
                varRetorno = varRetorno + Environment.NewLine + "--> A Porta do servidor não foi informada !!!";
            }

            if (this.varDbaType.Equals("ORACLE") == true)
            {
                if (String.IsNullOrEmpty(this.txDbaService.Text) == true)
                {
                    varRetorno = varRetorno + Environment.NewLine + "--> O SID não foi informado !!!";
                }
            }

            if (String.IsNullOrEmpty(this.txDbaUserId.Text) == true)
            {
                varRetorno = varRetorno + Environment.NewLine + "--> O Usuário de conexão não foi informado !!!";
            }

            if (this.varDbaType.Equals("ORACLE") == false)
            {
                if (String.IsNullOrEmpty(this.txDbaName.Text) == true)
                {
                    varRetorno = varRetorno + Environment.NewLine + "--> O Nome do banco de dados não foi informado !!!";
                }
            }

            // Requires the mark left by the last test; a failed or warning-only test clears it,
            // and so does never running a test.
            if (clsFunction.funcGetValue((string)this.btDbaTest.Tag).Equals("TESTED") == false)
            {
                varRetorno = varRetorno + Environment.NewLine + "--> O teste de conexão com o banco de dados não foi realizado !!!";
            }

            if (String.IsNullOrEmpty(varRetorno) == false)
            {
                MessageBox.Show("Confirme os dados antes de continuar" + varRetorno, "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                return false;
            }

            return true;
        }

        public string funcGetDbaServer()
        {
            return this.txDbaServer.Text;
        }
        public string funcGetDbaService()
        {
            return this.txDbaService.Text;
        }

        public string funcGetDbaPort()
        {
            return this.txDbaPort.Text;
        }

        public string funcGetDbaUserId()
        {
            return this.txDbaUserId.Text;
        }

        public string funcGetDbaPassword()
        {
            return this.txDbaPassword.Text;
        }
        public string funcGetDbaName()
        {
            return this.txDbaName.Text;
        }

        /// <summary>
        /// Returns the checkbox state even for Oracle, where the box is hidden but keeps the value
        /// loaded from the configuration.
        /// </summary>
        public bool funcGetDbaCreate()
        {
            return this.ckDbaCreate.Checked;
        }

        /// <summary>
        /// Returns the extra connection parameters exactly as typed; the test passed them as the
        /// last argument to funcGetDbaStrCon.
        /// </summary>
        public string funcGetDbaConStr()
        {
            return  this.txDbaConStr.Text;
        }

        #endregion Methodos Publicos

    }
}
