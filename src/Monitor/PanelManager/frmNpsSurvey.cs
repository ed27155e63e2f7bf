/*
 * Shows eleven radio buttons for the score and a comment box. Send stays disabled until a score
 * has been chosen. Sending fills the survey object and stores it only when it has an id, then
 * closes the form with OK; "Agora não" closes it with Cancel and changes nothing.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using data.fiscal.io;

namespace Monitor.PanelManager
{
    /// <summary>
    /// The satisfaction survey (NPS): a score from 0 to 10 and a comment, kept on the survey's row
    /// with the day of the answer, so it is not asked again.
    /// </summary>
    public class frmNpsSurvey : Form
    {
        private readonly NpsSurvey _NpsSurvey;
        /// <summary>
        /// Index i holds the button for score i, from 0 to 10.
        /// </summary>
        private readonly RadioButton[] rbScore = new RadioButton[11];
        private readonly TextBox txtComment = new TextBox { Location = new Point(20, 130), Size = new Size(540, 60), Multiline = true };
        private readonly Button btSend = new Button { Text = "Enviar", Location = new Point(390, 205), Size = new Size(80, 30), Enabled = false };
        private readonly Button btLater = new Button { Text = "Agora não", Location = new Point(480, 205), Size = new Size(80, 30), DialogResult = DialogResult.Cancel };

        public frmNpsSurvey(NpsSurvey pNpsSurvey)
        {
            // Without a survey, a blank one is used; it has no id, so the answer is never stored.
            _NpsSurvey = pNpsSurvey ?? new NpsSurvey();
            Text = "Pesquisa de Satisfação";
            ClientSize = new Size(580, 250);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            CancelButton = btLater;
            // A survey with no question of its own shows this default question.
            string varQuestion = clsFunction.IsEmpty(_NpsSurvey.NpsQuestion) ? "Em uma escala de 0 a 10, o quanto você recomendaria o Monitor a um amigo ou colega?" : _NpsSurvey.NpsQuestion;
            Controls.Add(new Label { Location = new Point(20, 15), Size = new Size(540, 40), Font = new Font("Verdana", 9.75F, FontStyle.Bold), Text = varQuestion });
            for (int i = 0; i <= 10; i++)
            {
                // Buttons are placed 49 pixels apart: score 10 starts at x = 510 and ends at 555,
                // inside the 580-pixel form. Tag carries the score itself.
                rbScore[i] = new RadioButton { Text = i.ToString(), Location = new Point(20 + i * 49, 60), Size = new Size(45, 24), Tag = i };
                // Any change re-checks all the buttons, so Send is enabled exactly while some
                // score is checked.
                rbScore[i].CheckedChanged += (s, e) => btSend.Enabled = rbScore.Any(r => r.Checked);
            }
            Controls.AddRange(rbScore);
            Controls.Add(new Label { Location = new Point(20, 108), AutoSize = true, Text = "Conte-nos o motivo da sua nota (opcional):" });
            Controls.AddRange(new Control[] { txtComment, btSend, btLater });
            btSend.Click += async (s, e) =>
            {
                // Send is disabled first so that a second click cannot store the answer again
                // during the await.
                btSend.Enabled = false;
                // The score is kept as text, for example "7".
                _NpsSurvey.NpsScore = rbScore.First(r => r.Checked).Tag.ToString();
                _NpsSurvey.NpsComment = txtComment.Text.Trim();
                // The answer time is written in local time as "yyyy-MM-dd HH:mm:ss".
                _NpsSurvey.NpsAnswerDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // A survey without id (the "npssurvey" command with none pending) has no row to keep.
                if (!clsFunction.IsEmpty(_NpsSurvey.NpsId))
                {
                    await new clsDataNpsSurvey().funcUpdateAsync(_NpsSurvey);
                }
                // The form closes with OK whether or not a row was updated.
                DialogResult = DialogResult.OK;
                Close();
            };
        }
    }
}
