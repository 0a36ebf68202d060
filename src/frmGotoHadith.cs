/*
 * A dialog for jumping to a hadith by number. It opens with the first typed digit already in the
 * box. OK accepts only a whole number from 1 to Hadiths.Count, then calls the main window's
 * GotoHadith and sets DialogResult to OK. Any other entry beeps and keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Media;
using System.ComponentModel;
using System.Windows.Forms;

namespace Koran
{
	/// <summary>
	/// Диалоговое окно перехода на хадис.
	/// </summary>
	public class frmGotoHadith: Form
	{
		private frmMain MainForm;	// главное окно

		/// <summary>
		/// Освобождение ресурсов.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private IContainer components;
		private Label labelHadith;
		private TextBox textHadith;
		private Button buttonOK;
		private Button buttonCancel;

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelHadith = new System.Windows.Forms.Label();
			this.textHadith = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// labelHadith
			//
			this.labelHadith.AutoSize = true;
			this.labelHadith.Location = new System.Drawing.Point(9, 6);
			this.labelHadith.Name = "labelHadith";
			this.labelHadith.Size = new System.Drawing.Size(40, 13);
			this.labelHadith.TabIndex = 0;
			this.labelHadith.Text = "Хадис:";

			//
			// textHadith
			//
			this.textHadith.Location = new System.Drawing.Point(12, 23);
			this.textHadith.MaxLength = 4;
			this.textHadith.Name = "textHadith";
			this.textHadith.Size = new System.Drawing.Size(216, 20);
			this.textHadith.TabIndex = 1;

			//
			// buttonOK
			//
			this.buttonOK.Location = new System.Drawing.Point(12, 56);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(100, 25);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;

			//
			// buttonCancel
			//
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(128, 56);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(100, 25);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Отмена";
			this.buttonCancel.UseVisualStyleBackColor = true;

			//
			// frmGotoHadith
			//
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(240, 93);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textHadith);
			this.Controls.Add(this.labelHadith);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmGotoHadith";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Переход к хадису";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Конструктор формы диалога.
		/// </summary>
		/// <param name="owner">Главное окно.</param>
		/// <param name="digit">Первая набранная цифра номера хадиса.</param>
		public frmGotoHadith(frmMain owner, int digit)
		{
			InitializeComponent();

			this.Icon = new Icon(this.GetType(), "koran.ico");
			MainForm = owner;

			// The caret goes after the digit, so typing 5 after a starting 2 gives 25 instead of
			// replacing the 2.
			textHadith.Text = digit.ToString();
			textHadith.Select(textHadith.Text.Length, 0);

			// buttonOK has no DialogResult of its own, so the dialog closes only when this handler
			// sets one; Enter reaches it through AcceptButton.
			buttonOK.Click += new EventHandler(buttonOK_Click);
		}

		/// <summary>
		/// Событие нажатия кнопки OK.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			int hadith;
			// Hadiths.Count stays 0 until Hadiths.Init has run, and until then every number is
			// rejected.
			if (!int.TryParse(textHadith.Text, out hadith) || hadith < 1 || hadith > Hadiths.Count)
			{
				// неверный номер - окно остается открытым
				SystemSounds.Beep.Play();
				textHadith.SelectAll();
				textHadith.Select();
				return;
			}
			MainForm.GotoHadith(hadith);
			this.DialogResult = DialogResult.OK;
		}
	}
}
