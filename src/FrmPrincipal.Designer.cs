using System;

namespace Inside.Sincronizador
{
    partial class FrmPrincipal
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblProgresso;
        private System.ComponentModel.BackgroundWorker bgWorkerSincronizarArquivos;
        private System.Windows.Forms.Label lblVersao;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPrincipal));
            this.lblProgresso = new System.Windows.Forms.Label();
            this.bgWorkerSincronizarArquivos = new System.ComponentModel.BackgroundWorker();
            this.lblVersao = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblProgresso
            // 
            this.lblProgresso.BackColor = System.Drawing.Color.Transparent;
            this.lblProgresso.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblProgresso.Font = new System.Drawing.Font("Segoe UI Semibold", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProgresso.ForeColor = System.Drawing.Color.White;
            this.lblProgresso.Location = new System.Drawing.Point(0, 180);
            this.lblProgresso.Name = "lblProgresso";
            this.lblProgresso.Size = new System.Drawing.Size(384, 36);
            this.lblProgresso.TabIndex = 3;
            this.lblProgresso.Text = "Carregando arquivos";
            this.lblProgresso.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bgWorkerSincronizarArquivos
            // 
            this.bgWorkerSincronizarArquivos.WorkerReportsProgress = true;
            this.bgWorkerSincronizarArquivos.WorkerSupportsCancellation = true;
            this.bgWorkerSincronizarArquivos.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BgWorkerSincronizarArquivos_DoWork);
            this.bgWorkerSincronizarArquivos.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BgWorkerSincronizarArquivos_ProgressChanged);
            this.bgWorkerSincronizarArquivos.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BgWorkerSincronizarArquivos_RunWorkerCompleted);
            // 
            // lblVersao
            // 
            this.lblVersao.BackColor = System.Drawing.Color.Transparent;
            this.lblVersao.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblVersao.Font = new System.Drawing.Font("Segoe UI Semibold", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblVersao.ForeColor = System.Drawing.Color.White;
            this.lblVersao.Location = new System.Drawing.Point(0, 0);
            this.lblVersao.Name = "lblVersao";
            this.lblVersao.Size = new System.Drawing.Size(384, 13);
            this.lblVersao.TabIndex = 4;
            this.lblVersao.Text = "v...";
            this.lblVersao.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // FrmPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Inside.Sincronizador.Properties.Resources.bg2022;
            this.ClientSize = new System.Drawing.Size(384, 216);
            this.Controls.Add(this.lblVersao);
            this.Controls.Add(this.lblProgresso);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmPrincipal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Inside Sincronizador";
            this.Load += new System.EventHandler(this.FrmPrincipal_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
