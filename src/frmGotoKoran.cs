/*
 * Modal dialog that reads a sura number and an optional ayat number and checks them against
 * Suras.Count and Suras.Ayats. Valid numbers are handed to the owner's GotoKoran, and the dialog
 * then closes with OK; bad input beeps and keeps it open. Enter presses OK and Esc presses Cancel.
 */
using System;
using System.Drawing;
using System.Media;
using System.ComponentModel;
using System.Windows.Forms;

namespace Koran
{
	/// <summary>
	/// Диалоговое окно перехода на суру и аят.
	/// </summary>
	public class frmGotoKoran: Form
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
		private Label labelSura;
		private TextBox textSura;
		private Label labelAyat;
		private TextBox textAyat;
		private Button buttonOK;
		private Button buttonCancel;

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelSura = new System.Windows.Forms.Label();
			this.textSura = new System.Windows.Forms.TextBox();
			this.labelAyat = new System.Windows.Forms.Label();
			this.textAyat = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// labelSura
			//
			this.labelSura.AutoSize = true;
			this.labelSura.Location = new System.Drawing.Point(9, 6);
			this.labelSura.Name = "labelSura";
			this.labelSura.Size = new System.Drawing.Size(36, 13);
			this.labelSura.TabIndex = 0;
			this.labelSura.Text = "Сура:";

			//
			// textSura
			//
			this.textSura.Location = new System.Drawing.Point(12, 23);
			this.textSura.MaxLength = 3;
			this.textSura.Name = "textSura";
			this.textSura.Size = new System.Drawing.Size(100, 20);
			this.textSura.TabIndex = 1;

			//
			// labelAyat
			//
			this.labelAyat.AutoSize = true;
			this.labelAyat.Location = new System.Drawing.Point(125, 6);
			this.labelAyat.Name = "labelAyat";
			this.labelAyat.Size = new System.Drawing.Size(30, 13);
			this.labelAyat.TabIndex = 2;
			this.labelAyat.Text = "Аят:";

			//
			// textAyat
			//
			this.textAyat.Location = new System.Drawing.Point(128, 23);
			this.textAyat.MaxLength = 3;
			this.textAyat.Name = "textAyat";
			this.textAyat.Size = new System.Drawing.Size(100, 20);
			this.textAyat.TabIndex = 3;

			//
			// buttonOK
			//
			this.buttonOK.Location = new System.Drawing.Point(12, 56);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(100, 25);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;

			//
			// buttonCancel
			//
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(128, 56);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(100, 25);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Отмена";
			this.buttonCancel.UseVisualStyleBackColor = true;

			//
			// frmGotoKoran
			//
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(240, 93);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textAyat);
			this.Controls.Add(this.labelAyat);
			this.Controls.Add(this.textSura);
			this.Controls.Add(this.labelSura);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmGotoKoran";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Переход к суре и аяту";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Конструктор формы диалога.
		/// </summary>
		/// <param name="owner">Главное окно.</param>
		/// <param name="sura">Номер суры или первая набранная цифра.</param>
		/// <param name="ayat">-1 - ввод номера суры, 0 - ввод номера аята в указанной суре.</param>
		public frmGotoKoran(frmMain owner, int sura, int ayat)
		{
			InitializeComponent();

			this.Icon = new Icon(this.GetType(), "koran.ico");
			MainForm = owner;

			textSura.Text = sura.ToString();
			// The caret goes after the prefilled number, so a digit typed next extends it, e.g. a
			// first digit "1" becomes "12".
			textSura.Select(textSura.Text.Length, 0);
			// With ayat 0 the sura is already known, so typing starts in the ayat box.
			if (ayat == 0) this.ActiveControl = textAyat;

			buttonOK.Click += new EventHandler(buttonOK_Click);
		}

		/// <summary>
		/// Событие нажатия кнопки OK.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			int sura, ayat = 0;
			// Non-numeric text or a sura outside 1..Suras.Count is refused. An ayat of 0 passes
			// the check further down.
			if (!int.TryParse(textSura.Text, out sura) || sura < 1 || sura > Suras.Count)
			{
				Refuse(textSura);
				return;
			}
			// пустой номер аята - переход в начало суры
			if (textAyat.Text.Trim() != "" &&
				(!int.TryParse(textAyat.Text, out ayat) || ayat < 0 || ayat > Suras.Ayats(sura)))
			{
				Refuse(textAyat);
				return;
			}
			MainForm.GotoKoran(sura, ayat);
			// окно закрывается только при верных номерах (у кнопки OK нет DialogResult)
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Отказ: сигнал, выделение неверного поля, окно остается открытым.
		/// </summary>
		private void Refuse(TextBox text)
		{
			// Selecting all first means the next keystroke replaces the whole wrong entry.
			SystemSounds.Beep.Play();
			text.SelectAll();
			text.Select();
		}
	}
}
