/*
 * Builds and shows a modal message dialog in place of the system message box. A two-row table
 * holds an optional system icon and a wrapping label on top, with a right-aligned row of buttons
 * below. Each button carries a DialogResult, so clicking one closes the dialog and Show returns
 * that value. Escape presses whichever button ends up as the form's CancelButton. The form, its
 * font and the icon bitmap are released after the dialog closes.
 */
using System.Drawing;
using System.Windows.Forms;

public static class CustomMessageBox
{
    public static DialogResult Show(
        IWin32Window owner,
        string message,
        string title,
        MessageBoxButtons buttons,
        MessageBoxIcon icon)
    {
        // The using block disposes the form and its child controls once Show returns.
        using (Form form = new Form())
        {
            // --- 窗体基础设置 ---
            form.Text = title;
            form.StartPosition = FormStartPosition.CenterParent;
            form.FormBorderStyle = FormBorderStyle.FixedDialog; // 固定大小
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            // AutoSize with GrowAndShrink lets the form fit itself to the table, so the dialog
            // grows with the message length and the number of buttons.
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.Padding = new Padding(15);
            
            // 设置全局更大的字体
            form.Font = new Font("Tahoma", 10F, FontStyle.Regular); 

            // --- 布局管理器 ---
            TableLayoutPanel mainLayout = new TableLayoutPanel();
            mainLayout.Dock = DockStyle.Fill;
            mainLayout.ColumnCount = 2;
            mainLayout.RowCount = 2;
            mainLayout.AutoSize = true;
            // 第一列给图标，自动调整大小；第二列占满
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // --- 1. 图标部分 ---
            PictureBox iconBox = new PictureBox();
            iconBox.SizeMode = PictureBoxSizeMode.AutoSize;
            // 根据传入的图标类型显示系统图标
            if (icon == MessageBoxIcon.Question) iconBox.Image = SystemIcons.Question.ToBitmap();
            else if (icon == MessageBoxIcon.Error) iconBox.Image = SystemIcons.Error.ToBitmap();
            else if (icon == MessageBoxIcon.Warning) iconBox.Image = SystemIcons.Warning.ToBitmap();
            else if (icon == MessageBoxIcon.Information) iconBox.Image = SystemIcons.Information.ToBitmap();
            

            // Only Question, Error, Warning and Information set an image. Their enum aliases, such
            // as Hand or Exclamation, share those values and match too, while None leaves the icon
            // out.
            if (iconBox.Image != null)
            {
                mainLayout.Controls.Add(iconBox, 0, 0); 
            }

            // --- 2. 文字部分 ---
            Label textLabel = new Label();
            textLabel.Text = message;
            // A height of 0 means no height limit, so text wider than 500 pixels wraps onto more
            // lines and the label grows downward.
            textLabel.MaximumSize = new Size(500, 0); // 限制最大宽度，防止太长
            textLabel.AutoSize = true;
            textLabel.Margin = new Padding(10, 3, 3, 10); // 文字与图标之间的间距
            mainLayout.Controls.Add(textLabel, 1, 0); 
            
            // 如果没有图标，文字横跨两列
            if (iconBox.Image == null) mainLayout.SetColumnSpan(textLabel, 2);

            // --- 3. 按钮部分 ---
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
            buttonPanel.FlowDirection = FlowDirection.RightToLeft; // 按钮靠右排列
            buttonPanel.AutoSize = true;
            buttonPanel.Dock = DockStyle.Fill;
            buttonPanel.Margin = new Padding(0, 10, 0, 0);
            mainLayout.SetColumnSpan(buttonPanel, 2); // 按钮面板占满底部
            // Row 1 sits below the icon and text row.
            mainLayout.Controls.Add(buttonPanel, 0, 1); 

            DialogResult result = DialogResult.Cancel;

            // --- 根据需求创建按钮 ---
            if (buttons == MessageBoxButtons.YesNoCancel)
            {
                // CreateButton makes each new button the CancelButton, so after these three calls
                // Yes would answer Escape; the assignment below restores Cancel.
                Button btnCancel = CreateButton("Cancel", DialogResult.Cancel, form);
                Button btnNo = CreateButton("No", DialogResult.No, form);
                Button btnYes = CreateButton("Yes", DialogResult.Yes, form);
                form.CancelButton = btnCancel; // ESC 键对应取消
                
                buttonPanel.Controls.Add(btnCancel);
                buttonPanel.Controls.Add(btnNo);
                buttonPanel.Controls.Add(btnYes);
            }
            else if (buttons == MessageBoxButtons.OK)
            {
                // With only OK, the button is both CancelButton (set by CreateButton) and
                // AcceptButton, so Escape and Enter both return OK.
                Button btnOK = CreateButton("OK", DialogResult.OK, form);
                buttonPanel.Controls.Add(btnOK);
                form.AcceptButton = btnOK; // 回车键默认触发
            }
            else
            {
                // YesNo, OKCancel, RetryCancel and AbortRetryIgnore: added last button first, so
                // they read left to right on screen, and the last one (No, Cancel or Ignore)
                // answers Escape.
                DialogResult[] results = buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No }
                    : buttons == MessageBoxButtons.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel }
                    : buttons == MessageBoxButtons.RetryCancel ? new[] { DialogResult.Retry, DialogResult.Cancel }
                    : new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                // Tracing YesNo: No is added first, then Yes. The right-to-left panel puts the
                // first control at the right, giving Yes then No on screen. Each button's text is
                // the enum name, such as Retry.
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    buttonPanel.Controls.Add(CreateButton(results[i].ToString(), results[i], form));
                }
                // Controls[0] is the first button added, which is the last element of results.
                // This replaces the CancelButton left by CreateButton, which was the last created
                // button and so the first element.
                form.CancelButton = (Button)buttonPanel.Controls[0];
            }

            // 将主布局加入窗体
            form.Controls.Add(mainLayout);

            // 显示窗体并等待结果
            result = form.ShowDialog(owner);
            // Disposing the form leaves its font and the icon bitmap to the finalizer.
            iconBox.Image?.Dispose();
            // The font is released only after ShowDialog returns, because the controls draw with
            // it while the dialog is open.
            form.Font.Dispose();
            return result;
        }
    }

    // 辅助方法：创建统一风格的按钮
    private static Button CreateButton(string text, DialogResult dialogResult, Form form)
    {
        // Besides building the button, this makes it the form's CancelButton, so a caller wanting
        // a different Escape button must assign it after its final CreateButton call.
        Button btn = new Button();
        btn.Text = text;
        btn.DialogResult = dialogResult;
        btn.Width = 80;
        btn.Height = 30;
        btn.UseVisualStyleBackColor = true;

        // 全局的关闭窗体绑定到 ESC 键
        form.CancelButton = btn; 
        return btn;
    }
}
