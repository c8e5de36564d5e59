using System;
using System.Drawing;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    /// <summary>
    /// Step-by-step editor over the robot parameter editor's grid: one Element row per step, with
    /// its name, STL file, axis type, limits, origin and axis vector. It edits a copy of the rows.
    /// Finish writes the values it changed into the grid's cells; Cancel or closing the window
    /// leaves the grid as it was.
    /// </summary>
    public class TeldanorWizardForm : Form
    {
        // The grid columns one step edits. Each input box is named after its column.
        private static readonly string[] Fields = { "Nom", "Fichier", "Type_axe", "Mini_axe", "Maxi_axe", "Origine_X", "Origine_Y", "Origine_Z", "Vecteur_X", "Vecteur_Y", "Vecteur_Z" };

        private readonly DataGridView _grid;
        private readonly string[][] _loaded;
        private readonly string[][] _values;
        private readonly TextBox[] _boxes = new TextBox[Fields.Length];
        private readonly Label _lblStep;
        private readonly Button _btnBack;
        private readonly Button _btnNext;
        private int _step;

        public TeldanorWizardForm(DataGridView grid)
        {
            _grid = grid;
            Text = "TIP - Robot Element Wizard";
            ClientSize = new Size(470, 456);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.FromArgb(30, 37, 43);
            ForeColor = Color.White;
            Font = new Font("Tahoma", 9.5f, FontStyle.Regular);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            _loaded = new string[grid.Rows.Count][];
            _values = new string[grid.Rows.Count][];
            for (int r = 0; r < _loaded.Length; r++)
            {
                _loaded[r] = new string[Fields.Length];
                for (int f = 0; f < Fields.Length; f++)
                {
                    _loaded[r][f] = Convert.ToString(grid.Rows[r].Cells[Fields[f]].Value);
                }
                _values[r] = (string[])_loaded[r].Clone();
            }

            _lblStep = new Label() { Location = new Point(14, 14), AutoSize = true, ForeColor = Color.Yellow, Font = new Font("Tahoma", 10f, FontStyle.Bold) };
            Controls.Add(_lblStep);
            for (int f = 0; f < Fields.Length; f++)
            {
                // Each box is labelled with its grid column's header, e.g. "Origin X (mm)".
                Controls.Add(new Label() { Text = grid.Columns[Fields[f]].HeaderText.Replace("\n", " "), Location = new Point(14, 52 + f * 32), AutoSize = true, ForeColor = Color.LightGray });
                _boxes[f] = new TextBox()
                {
                    Name = Fields[f],
                    Location = new Point(236, 49 + f * 32),
                    Width = 220,
                    BackColor = Color.FromArgb(15, 20, 25),
                    ForeColor = Color.Cyan,
                    BorderStyle = BorderStyle.FixedSingle,
                    Font = new Font("Consolas", 10f, FontStyle.Bold)
                };
                Controls.Add(_boxes[f]);
            }

            _btnBack = AddButton("btnBack", "< BACK", 14, Color.Cyan, () => { KeepStep(); ShowStep(_step - 1); });
            _btnNext = AddButton("btnNext", "NEXT >", 126, Color.Cyan, () => { KeepStep(); ShowStep(_step + 1); });
            AddButton("btnFinish", "FINISH", 238, Color.FromArgb(46, 204, 113), Finish);
            AddButton("btnCancel", "CANCEL", 350, Color.FromArgb(231, 76, 60), Close);
            ShowStep(0);
        }

        /// <summary>
        /// Adds a flat button in the editor's style to the bottom row.
        /// </summary>
        private Button AddButton(string name, string text, int x, Color color, Action onClick)
        {
            Button btn = new Button()
            {
                Name = name,
                Text = text,
                Size = new Size(106, 34),
                Location = new Point(x, 408),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = color,
                Font = new Font("Tahoma", 10f, FontStyle.Bold)
            };
            btn.FlatAppearance.BorderColor = color;
            btn.Click += (s, ev) => onClick();
            Controls.Add(btn);
            return btn;
        }

        /// <summary>
        /// Shows row n's values in the boxes. Back is off on the first step, Next on the last.
        /// </summary>
        private void ShowStep(int n)
        {
            _step = n;
            _lblStep.Text = "Step " + (n + 1) + " / " + _values.Length + " : " + _grid.Rows[n].Cells["Section"].Value;
            for (int f = 0; f < Fields.Length; f++)
            {
                _boxes[f].Text = _values[n][f];
            }
            _btnBack.Enabled = n > 0;
            _btnNext.Enabled = n < _values.Length - 1;
        }

        /// <summary>
        /// Keeps the boxes' text as the current step's values.
        /// </summary>
        private void KeepStep()
        {
            for (int f = 0; f < Fields.Length; f++)
            {
                _values[_step][f] = _boxes[f].Text;
            }
        }

        /// <summary>
        /// Writes only the cells whose value the wizard changed, so an edit made meanwhile in the
        /// grid itself is kept, then closes with DialogResult OK.
        /// </summary>
        private void Finish()
        {
            KeepStep();
            for (int r = 0; r < _values.Length; r++)
            {
                for (int f = 0; f < Fields.Length; f++)
                {
                    if (_values[r][f] != _loaded[r][f])
                    {
                        _grid.Rows[r].Cells[Fields[f]].Value = _values[r][f];
                    }
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    /// <summary>
    /// Opens the TIP wizard from the robot parameter editor.
    /// </summary>
    public static class RobotWizardManager
    {
        /// <summary>
        /// Shows a wizard over the owner for the grid's Element rows: with ShowDialog when modal is
        /// true, otherwise with Show, so that it returns at once and the wizard stays over the
        /// owner. onApplied(wizard) runs after Finish has written the grid, not after Cancel.
        /// </summary>
        public static void ShowWizard(Form owner, DataGridView grid, Action<TeldanorWizardForm> onApplied, bool modal)
        {
            TeldanorWizardForm wizard = new TeldanorWizardForm(grid);
            wizard.FormClosed += (s, ev) =>
            {
                if (wizard.DialogResult == DialogResult.OK)
                {
                    onApplied(wizard);
                }
            };
            if (modal)
            {
                wizard.ShowDialog(owner);
                wizard.Dispose();
            }
            else
            {
                wizard.Show(owner);
            }
        }
    }
}
