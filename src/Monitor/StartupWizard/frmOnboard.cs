/*
 * Walks a new installation through up to four steps in a fixed dialog, starting at the step the
 * caller passes. Each step rebuilds the content panel from scratch. Continuar saves the step on
 * screen before moving to the next enumeration value, so the order of enDataType is the order of
 * the wizard. The first step writes the user's name and e-mail into the stored configuration, the
 * second and fourth store parameters, and the third opens the company form when no company exists.
 * The dialog ends with OK only after the last step saves, while Depois closes it with Cancel at
 * any step without saving the step shown.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using srv.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// The first steps of a new installation, from the step given to the last: the user's name and
    /// e-mail (configuration), what the user wants the Monitor for (parameter FIRST_INTENTION), the
    /// first company (the company form) and the introduction videos (parameter YOUTUBE_ONBOARDING).
    /// </summary>
    public class frmOnboard : Form
    {
        /// <summary>
        /// The declaration order is the step order: the Continuar handler advances by adding one to
        /// the current value, so a new step runs where it is placed here.
        /// </summary>
        public enum enDataType
        {
            Initial,
            InformChoise,
            InformCompany,
            YoutubeOnboarding
        }

        /// <summary>
        /// The texts of the second step's radio buttons; the chosen text itself is what gets stored
        /// as FIRST_INTENTION, so rewording one changes the stored value.
        /// </summary>
        private static readonly string[] consChoices = { "Baixar os XML das notas recebidas", "Manifestar as notas recebidas", "Acompanhar os CT-e e MDF-e", "Guardar e enviar os documentos à contabilidade" };

        private readonly Panel pnStep = new Panel { Location = new Point(0, 0), Size = new Size(520, 210) };
        private readonly Label lbError = new Label { Name = "lbError", Location = new Point(20, 215), Size = new Size(300, 20), ForeColor = Color.Firebrick };
        private readonly Button btNext = new Button { Name = "btNext", Text = "Continuar", Location = new Point(330, 235), Size = new Size(90, 30) };
        private readonly Button btLater = new Button { Text = "Depois", Location = new Point(430, 235), Size = new Size(80, 30), DialogResult = DialogResult.Cancel };
        private readonly clsDataParameter _clsDataParam = new clsDataParameter();
        /// <summary>
        /// The step on screen; set only by funcShowStep and read by the save and by the Continuar
        /// handler.
        /// </summary>
        private enDataType _DataType;

        public frmOnboard(enDataType pDataType)
        {
            Text = "Bem-vindo ao Monitor";
            ClientSize = new Size(520, 275);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            AcceptButton = btNext;
            CancelButton = btLater;
            Controls.AddRange(new Control[] { pnStep, lbError, btNext, btLater });
            btNext.Click += async (s, e) =>
            {
                // Disabled while the step saves, so a second click or Enter during the await
                // cannot save it twice or skip a step.
                btNext.Enabled = false;
                // A failed save leaves the same step up, with the reason already in lbError, and
                // just enables the button again.
                if (await funcSaveStepAsync())
                {
                    // The last step closes the dialog with OK instead of advancing; the return
                    // skips re-enabling a button on a closing form.
                    if (_DataType == enDataType.YoutubeOnboarding)
                    {
                        DialogResult = DialogResult.OK;
                        Close();
                        return;
                    }
                    funcShowStep(_DataType + 1);
                }
                btNext.Enabled = true;
            };
            // Runs after the handler is wired and the controls are added, so the first step draws
            // into a panel already on the form.
            funcShowStep(pDataType);
        }

        /// <summary>
        /// Clears the panel and the error, then adds the step's controls; the save reads them back
        /// by name (txtUserName, txtUserEmail) or by type, so those names must match
        /// funcSaveStepAsync.
        /// </summary>
        private void funcShowStep(enDataType pDataType)
        {
            _DataType = pDataType;
            lbError.Text = "";
            pnStep.Controls.Clear();
            // Read on every step but used only by the first one, where the name and e-mail already
            // stored appear in their boxes.
            Configuration varConfig = new clsDataConfig().funcGetItemByKey();
            switch (pDataType)
            {
                case enDataType.Initial:
                    funcAddTitle("Para começar, quem é você?");
                    pnStep.Controls.Add(new Label { Text = "Nome:", Location = new Point(20, 73), AutoSize = true });
                    pnStep.Controls.Add(new TextBox { Name = "txtUserName", Location = new Point(100, 70), Size = new Size(380, 22), Text = varConfig.UserName });
                    pnStep.Controls.Add(new Label { Text = "E-mail:", Location = new Point(20, 103), AutoSize = true });
                    pnStep.Controls.Add(new TextBox { Name = "txtUserEmail", Location = new Point(100, 100), Size = new Size(380, 22), Text = varConfig.UserEmail });
                    break;
                case enDataType.InformChoise:
                    funcAddTitle("O que você quer fazer primeiro com o Monitor?");
                    for (int i = 0; i < consChoices.Length; i++)
                    {
                        // All buttons share the panel, so at most one stays checked; the first
                        // starts checked, which lets the save always find one. Each sits 28 pixels
                        // below the last: the fourth at 65 + 3 × 28 = 149.
                        pnStep.Controls.Add(new RadioButton { Name = "rbChoice" + i, Text = consChoices[i], Location = new Point(20, 65 + i * 28), Size = new Size(460, 24), Checked = i == 0 });
                    }
                    break;
                case enDataType.InformCompany:
                    funcAddTitle("Cadastre a sua primeira empresa");
                    pnStep.Controls.Add(new Label { Location = new Point(20, 65), Size = new Size(480, 60), Text = "Com a empresa e o seu certificado digital o Monitor busca na SEFAZ os documentos emitidos contra ela. \"Continuar\" abre o cadastro." });
                    break;
                case enDataType.YoutubeOnboarding:
                    funcAddTitle("Conheça o Monitor em poucos minutos");
                    LinkLabel varVideos = new LinkLabel { Text = "Assistir aos vídeos de introdução", Location = new Point(20, 70), AutoSize = true };
                    varVideos.LinkClicked += (s, e) => clsHelpService.funcCallYoutubeChannel();
                    pnStep.Controls.Add(varVideos);
                    // Stays Concluir because the handler only ever moves forward.
                    btNext.Text = "Concluir";
                    break;
            }
        }

        private void funcAddTitle(string pTitle)
        {
            pnStep.Controls.Add(new Label { Text = pTitle, Location = new Point(20, 20), Size = new Size(480, 30), Font = new Font("Verdana", 11F, FontStyle.Bold) });
        }

        /// <summary>Keeps what the step asked; false (with the reason shown) when it is missing.</summary>
        private async System.Threading.Tasks.Task<bool> funcSaveStepAsync()
        {
            // Each case returns whether the dialog may move on to the next step.
            switch (_DataType)
            {
                case enDataType.Initial:
                    string varName = pnStep.Controls["txtUserName"].Text.Trim();
                    string varEmail = pnStep.Controls["txtUserEmail"].Text.Trim();
                    // Both are trimmed first, so a name of spaces only is refused.
                    if (clsFunction.IsEmpty(varName) || !clsFunction.funcIsValidEmail(varEmail))
                    {
                        lbError.Text = "Informe o seu nome e um e-mail válido.";
                        return false;
                    }
                    var varDataConfig = new clsDataConfig();
                    Configuration varConfig = varDataConfig.funcGetItemByKey();
                    varConfig.UserName = varName;
                    varConfig.UserEmail = varEmail;
                    // No stored ID means no configuration row yet: the row is inserted with the
                    // fingerprint value as its ID; otherwise the existing row is updated.
                    if (clsFunction.IsEmpty(varConfig.ID))
                    {
                        varConfig.ID = clsFingerPrint.Value();
                        varDataConfig.funcInsert(varConfig);
                    }
                    else varDataConfig.funcUpdate(varConfig);
                    return true;
                case enDataType.InformChoise:
                    // Takes the checked button's text, not its index.
                    RadioButton varChoice = pnStep.Controls.OfType<RadioButton>().First(r => r.Checked);
                    // The step advances only when the parameter store reports success.
                    return await _clsDataParam.funcSetAsync("FIRST_INTENTION", varChoice.Text);
                case enDataType.InformCompany:
                    // The company form opens only while no company is stored; the step succeeds
                    // whatever the user does in it, so closing the form without saving still moves
                    // on.
                    if (new clsDataFilial().funcGetList().Count == 0)
                    {
                        using (manager.fiscal.io.frmFilial varForm = new manager.fiscal.io.frmFilial(null))
                        {
                            varForm.ShowDialog(this);
                        }
                    }
                    return true;
                default:
                    // Only the last step reaches here; it records that the video step was
                    // completed.
                    return await _clsDataParam.funcSetAsync("YOUTUBE_ONBOARDING", "DONE");
            }
        }
    }
}
