namespace SimStore
{
  using System;
  using System.ComponentModel;
  using System.IO;
  using System.Reflection;
  using System.Threading;
  using System.Windows.Forms;

  /// <summary>
  /// Window containing support material.
  /// </summary>
  public class SupportMaterialWindow : Form
  {
    #region Attributes

    /// <summary>
    /// Relative path to the support material viewer flash move.
    /// </summary>
    private const string SupportMaterialFileName = "SupportViewer.swf";

    /// <summary>
    /// Filename of content to display.
    /// </summary>
    private string fileName;

    /// <summary>
    /// Dialog designer components.
    /// </summary>
    private System.ComponentModel.IContainer components;

    #endregion Attributes

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the SupportMaterialWindow class.
    /// </summary>
    public SupportMaterialWindow()
    {
      this.InitializeComponent();
    }
    #endregion Constructors

    #region Methods

    /// <summary>
    /// Display the window.
    /// </summary>
    /// <param name="fileName">Filename to display.</param>
    /// <returns>True if file exists.</returns>
    public bool Show(string fileName)
    {
      // A missing file returns false and the window is not shown.
      if (!File.Exists(fileName))
      {
        return false;
      }

      // Set relevant file infomation, if brand new window.
      if (this.fileName == null)
      {
        this.fileName = fileName;

        this.SetSupportMaterialFlashMovie();
        this.SetFlashParameter("RIInit", "545BFED0-6B8F-4777-96DF-8DBDD25BE650");
        this.SetFlashParameter("ContentFile", this.fileName);
      }
      else if (this.fileName != fileName)
      {
        // Just change name of file, if already initialized.
        this.fileName = fileName;
        this.CallFunction("ReloadContent", this.fileName);
      }

      base.Show();
      return true;
    }

    #region Support Material

    /// <summary>
    /// Set the flash file for the support material.
    /// </summary>
    private void SetSupportMaterialFlashMovie()
    {
      // Override path, if there's translation override resource available for this culture.
      string supportMaterialMovie = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SupportMaterialFileName);
      // Looks for a variant named with the two-letter UI language, and falls back to the default
      // viewer if none exists.
      string overrideContent = Path.GetDirectoryName(supportMaterialMovie) + Path.DirectorySeparatorChar
        + Path.GetFileNameWithoutExtension(supportMaterialMovie) + "."
        + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName
        + Path.GetExtension(supportMaterialMovie);
      if (File.Exists(overrideContent))
      {
        supportMaterialMovie = overrideContent;
      }

      // Cannot continue, if the movie doesn't exist.
      if (!File.Exists(supportMaterialMovie))
      {
        // Thrown when neither the language variant nor the default viewer file exists.
        throw new ApplicationException(string.Format("Unable to open support material viewer swf file at '{0}'", supportMaterialMovie));
      }

      this.SetFlashMovie(supportMaterialMovie);
    }

    /// <summary>
    /// Sets the flash movie to open.
    /// </summary>
    /// <param name="fileName">Filename to open.</param>
    private void SetFlashMovie(string fileName)
    {
      throw new Exception("Flash not supported");
    }

    /// <summary>
    /// Call flash function.
    /// </summary>
    /// <param name="name">Function name.</param>
    /// <param name="argument">Argument.</param>
    private void CallFunction(string name, string argument)
    {
      throw new Exception("Flash not supported");
    }

    /// <summary>
    /// Sets a flash parameter.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="val">Value.</param>
    private void SetFlashParameter(string name, string val)
    {
      throw new Exception("Flash not supported");
    }
    #endregion Support Material

    #region Dialog events

    /// <summary>
    /// Load the dialog.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    private void SupportMaterialWindow_Load(object sender, EventArgs e)
    {
      // Location and size come from user settings and are saved again on closing, so the window
      // reopens where it was left.
      this.Location = Properties.Settings.Default.SupportMaterialWindowLocation;
      this.Size = Properties.Settings.Default.SupportMaterialWindowSize;
    }

    /// <summary>
    /// Unload the dialog.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    private void SupportMaterialWindow_FormClosing(object sender, FormClosingEventArgs e)
    {
      Properties.Settings.Default.SupportMaterialWindowLocation = this.Location;
      Properties.Settings.Default.SupportMaterialWindowSize = this.Size;
      Properties.Settings.Default.Save();
    }
    #endregion Dialog events

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True, if managed resources should be disposed; otherwise false.</param>
    protected override void Dispose(bool disposing)
    {
      // Managed components are only released on an explicit dispose.
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion Methods

    #region Dialog designer

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(SupportMaterialWindow));
      this.SuspendLayout();
      // 
      // SupportMaterialWindow
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Name = "SupportMaterialWindow";
      this.FormClosing += new FormClosingEventHandler(this.SupportMaterialWindow_FormClosing);
      this.Load += new EventHandler(this.SupportMaterialWindow_Load);
      this.ResumeLayout(false);
    }
    #endregion Dialog designer
  }
}
