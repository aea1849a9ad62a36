using System.Windows.Forms;

namespace RalveBex.Controls
{
    /// <summary>
    /// Sealed user control with only designer setup; it adds no painting or child controls of its
    /// own.
    /// </summary>
    sealed class Separator : UserControl
    {

        #region Designer
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

   
        #endregion
        #endregion

        public Separator()
        {
            InitializeComponent();
            // Kept out of the tab order so keyboard focus never stops on it.
            TabStop = false;
        }


      }
}
