/*
 * Shows the locally installed packages in a sortable grid and lets the user install packages from
 * a file, a folder or a server, turn on conda for a package, and delete packages. All displayed
 * data goes through m_PackagesDataTable: Refresh rebuilds it from PackageManager, a DataView
 * sorted by name then version feeds the grid, and the grid's binding, painting and click handlers
 * read status codes and conda flags back out of the row cells. Package objects are not kept; each
 * handler looks the package up again by the name and version shown in its row. AttachSession must
 * run before the view is used, because it binds the grid, stores the session that status messages
 * and the deferred column update rely on, and loads the first set of rows. Each install path
 * installs, then runs the conda dialogs, then reloads the rows and selects the new one.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Globalization;
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using PelbeRex.Apex.Forms;
using MainWindowApp;

namespace LocalPackages
{
  internal class LocalPackagesView : PelbeRexView
  {
    /// <summary>
    /// Backing store for the grid. Its column names equal the grid columns' Name and
    /// DataPropertyName values, which is what lets the DataView bind each field to its column. Only
    /// Refresh adds rows, in the column order set in the constructor.
    /// </summary>
    private readonly DataTable m_PackagesDataTable;
    /// <summary>
    /// Set by AttachSession and used for status messages and for BeginInvoke on the main form, so
    /// it is null until that call.
    /// </summary>
    private WinFormSession m_Session;
    /// <summary>
    /// Supplies the library that DeletePackage checks for packages that are in use.
    /// </summary>
    private MainForm m_MainForm;
    /// <summary>
    /// Pending flag for the deferred UpdateAdditionalColumns call. It is true from the moment
    /// DataBindingCompleteEvent queues the call until that call finishes, so a burst of binding
    /// events queues only one pass.
    /// </summary>
    private Boolean m_InvalidPackageExist;
    private IContainer components;
    internal BasePanel gridPanel;
    private BaseDataGridView m_DataGridViewPackages;
    private ToolStrip m_ToolStripOptions;
    private ToolStripButton m_ButtonAddFile;
    private ToolStripButton m_ButtonAddServer;
    private Button m_DeleteButton;
    private ToolStripButton m_ButtonAddFolder;
    private DataGridViewTextBoxColumn GeneralStatusColumn;
    private DataGridViewTextBoxColumn GeneralStatusMessageColumn;
    private DataGridViewTextBoxColumn ResolutionStatusColumn;
    private DataGridViewTextBoxColumn ResolutionStatusMessageColumn;
    private DataGridViewTextBoxColumn WebsiteColumn;
    private DataGridViewTextBoxColumn NameColumn;
    private DataGridViewTextBoxColumn VersionColumn;
    private DataGridViewLinkColumn DescriptionColumn;
    private DataGridViewTextBoxColumn FullPathColumn;
    private DataGridViewCheckBoxColumn CondaEnabledColumn;
    private DataGridViewComboBoxColumn CanUseCondaColumn;

    #region Constructors

    /// <summary>
    /// Builds the table schema after InitializeComponent, because the table column names are read
    /// from the grid columns that InitializeComponent creates.
    /// </summary>
    public LocalPackagesView()
    {
      InitializeComponent();

      m_PackagesDataTable = new DataTable("Packages");

      // The order of these Add calls is the order in which Refresh passes values to Rows.Add. For
      // example, the eighth value, usesConda, lands in CanUseCondaColumn and the ninth in
      // CondaEnabledColumn. Status codes are stored as Int32 and cast back to PackageStatusCode
      // wherever they are read.
      m_PackagesDataTable.Columns.Add(new DataColumn(GeneralStatusColumn.Name, typeof(Int32)));
      m_PackagesDataTable.Columns.Add(new DataColumn(GeneralStatusMessageColumn.Name, typeof(String)));
      m_PackagesDataTable.Columns.Add(new DataColumn(ResolutionStatusColumn.Name, typeof(Int32)));
      m_PackagesDataTable.Columns.Add(new DataColumn(ResolutionStatusMessageColumn.Name, typeof(String)));
      m_PackagesDataTable.Columns.Add(new DataColumn(NameColumn.Name, typeof(String)));
      m_PackagesDataTable.Columns.Add(new DataColumn(DescriptionColumn.Name, typeof(String)));
      m_PackagesDataTable.Columns.Add(new DataColumn(FullPathColumn.Name, typeof(String)));
      m_PackagesDataTable.Columns.Add(new DataColumn(CanUseCondaColumn.Name, typeof(Boolean)));
      m_PackagesDataTable.Columns.Add(new DataColumn(CondaEnabledColumn.Name, typeof(Boolean)));
      m_PackagesDataTable.Columns.Add(new DataColumn(VersionColumn.Name, typeof(String)));
      m_PackagesDataTable.Columns.Add(new DataColumn(WebsiteColumn.Name, typeof(String)));
      this.Image16x16 = PelbeRex.Studio.Properties.Resources.PackageFolder;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Stores the session and main form, then sets cell padding and sort modes. It switches the
    /// grid to multi-select, replacing the designer's false, so DeletePackage can act on several
    /// selected rows. Finally it binds the grid and loads the rows.
    /// </summary>
    public void AttachSession(WinFormSession session, MainForm mainForm)
    {
      m_Session = session;
      m_MainForm = mainForm;

      NameColumn.DefaultCellStyle.Padding = new Padding(4, 0, 0, 0);
      DescriptionColumn.DefaultCellStyle.Padding = new Padding(4, 0, 0, 0);
      DescriptionColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
      CondaEnabledColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
      CondaEnabledColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
      VersionColumn.DefaultCellStyle.Padding = new Padding(4, 0, 0, 0);
      VersionColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
      m_DataGridViewPackages.MultiSelect = true;

      // The view has no row filter. Sorting by name and then version keeps all versions of one
      // package next to each other, and CurrentRows leaves out rows that have been deleted from
      // the table.
      m_DataGridViewPackages.DataSource = new DataView(
        m_PackagesDataTable,
        null,
        NameColumn.Name + "," + VersionColumn.Name,
        DataViewRowState.CurrentRows
      );

      // Fills the table now that the grid is bound, so the first display already lists every
      // installed package.
      Refresh();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Forces the entire set of installed Packages to be displayed
    /// </summary>
    private void Refresh()
    {
      // Rebuilds the table under an hourglass cursor. The rows are cleared and the change is
      // committed, then the table is refilled with one row per package of every installed package
      // type, which discards any earlier cell edits.
      using (new HourGlass())
      {
        // Select all Packages and get current state
        m_PackagesDataTable.Rows.Clear();
        m_PackagesDataTable.AcceptChanges();

        // Packages are walked by type only to load them; the DataView sort shows them in name and
        // version order regardless.
        foreach (PackageType type in new PackageManager().GetInstalledPackageTypes())
        {
          foreach (Package package in type.Packages)
          {
            // CondaEnabled is true only when the package uses conda and its conda environment is
            // present. A package that does not use conda gets false without the environment check.
            Boolean usesConda = CoreShared.PackageUsesConda(package);
            Boolean enableConda = false;
            if (usesConda)
            {
              enableConda = !CoreShared.IsPackageCondaEnvironmentMissing(package);
            }

            // Argument order must match the column order added in the constructor, or values land
            // in the wrong columns.
            m_PackagesDataTable.Rows.Add(
              package.GeneralStatus.Code,
              package.GeneralStatus.Message,
              package.ResolutionStatus.Code,
              package.ResolutionStatus.Message,
              package.Name,
              package.Description,
              package.Origin.FullName,
              usesConda,
              enableConda,
              package.Version,
              package.Url
            );
          }
        }

        UpdateControls();

        // Select the grid so that it appears to be the active control
        this.ActiveControl = m_DataGridViewPackages;
        m_DataGridViewPackages.Focus();

        // Removing the handler before adding it keeps exactly one CellPainting subscription,
        // counting the one made in InitializeComponent, however many times Refresh runs.
        m_DataGridViewPackages.CellPainting -= CellPaintingHandler;
        m_DataGridViewPackages.CellPainting += CellPaintingHandler;
      }
    }

    /// <summary>
    /// Updates the UI controls to reflect current conditions
    /// </summary>
    private void UpdateControls()
    {
      // Update the delete button

      Boolean enabled = m_PackagesDataTable.Rows.Count > 0;
      // Enabled whenever there is at least one row, whatever is selected. DeletePackage works only
      // on the selected rows, so with nothing selected it just reloads.
      m_DeleteButton.Enabled = enabled;
    }

    /// <summary>
    /// Persists the folder in which the next file or folder dialog starts.
    /// </summary>
    private void SetCurrentAddPackageFolder(string folderPath)
    {
      AddPackageSettings settings = new AddPackageSettings();
      settings.CurrentAddPackageFolder = folderPath;
      settings.Save();
    }

    /// <summary>
    /// Returns the saved start folder, or the user's Personal folder when the saved value is blank
    /// or the folder no longer exists. The fallback is saved as well, so the next call finds it
    /// directly.
    /// </summary>
    private string GetCurrentAddPackageFolder()
    {
      AddPackageSettings settings = new AddPackageSettings();

      if (String.IsNullOrWhiteSpace(settings.CurrentAddPackageFolder) == true || Directory.Exists(settings.CurrentAddPackageFolder) == false)
      {
        String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        SetCurrentAddPackageFolder(folderPath);
        return folderPath;
      }

      return settings.CurrentAddPackageFolder;
    }

    /// <summary>
    /// Reloads the table, then selects the first row whose name and version strings equal the given
    /// ones. For example, after version 2.1 of a package is installed, only that version's row is
    /// selected. If no row matches, nothing is selected, but the grid still takes focus.
    /// </summary>
    private void SelectExactPackageAndVersion(String name, String version)
    {
      Refresh();
      m_DataGridViewPackages.ClearSelection();
      foreach (DataGridViewRow row in m_DataGridViewPackages.Rows)
      {
        // Convert.ToString turns a DBNull cell into an empty string, so a row without a value only
        // matches an empty argument.
        var rowName = Convert.ToString(row.Cells[NameColumn.Index].Value);
        var rowVersion = Convert.ToString(row.Cells[VersionColumn.Index].Value);
        if (rowName == name && rowVersion == version)
        {
          row.Selected = true;
          break;
        }
      }

      // Select the grid so that it appears to be the active control
      this.ActiveControl = m_DataGridViewPackages;
      m_DataGridViewPackages.Focus();
    }

    /// <summary>
    /// Sets ReadOnly on every conda cell from the row's stored values. Each cell is first made
    /// editable, then locked when the package is invalid (PackageFailed or
    /// MetaDataPelbeRexVersionMismatch) or when any of the four conditions below holds. For
    /// example, a valid row with CanUseConda true, CondaEnabled false, a conda YAML file present
    /// and transformers not built only for conda stays editable.
    /// </summary>
    private void UpdateCondaCheckBoxes()
    {
      foreach (DataGridViewRow r in m_DataGridViewPackages.Rows)
      {
        PackageStatusCode generalStatus = (PackageStatusCode)Convert.ToInt32(r.Cells[GeneralStatusColumn.Index].Value);
        Boolean packageIsInvalid = generalStatus == PackageStatusCode.PackageFailed || generalStatus == PackageStatusCode.MetaDataPelbeRexVersionMismatch;

        // Handle the editing of conda column cells in response to various conditions

        r.Cells[CondaEnabledColumn.Index].ReadOnly = false;

        if (packageIsInvalid)
        {
          // Cannot edit conda usage with an invalid package
          r.Cells[CondaEnabledColumn.Index].ReadOnly = true;
        }
        else
        {
          // These two flags were filled in Refresh from PackageUsesConda and the environment
          // check.
          Boolean canUseConda = Convert.ToBoolean(r.Cells[CanUseCondaColumn.Index].Value);
          Boolean condaEnabled = Convert.ToBoolean(r.Cells[CondaEnabledColumn.Index].Value);
          Boolean hasCondaYAMLFile = HasCondaYAMLFileInPackageFolder(r);
          // The package is looked up again by name and version; the OnlyUsesBuiltForConda question
          // is asked only when the row can use conda.
          Package package = GetPackageFromRow(r);
          Boolean onlyUsesBuiltForConda = false;
          if (canUseConda)
          {
            onlyUsesBuiltForConda = CoreShared.OnlyUsesBuiltForConda(package);
          }

          if (canUseConda == false || condaEnabled == true || hasCondaYAMLFile == false || onlyUsesBuiltForConda == true)
          {
            // Cannot edit conda usage because either package does not support conda, conda already installed, there is no conda yaml file to install or the transformers were exclusively built for the conda package
            r.Cells[CondaEnabledColumn.Index].ReadOnly = true;
          }
        }
      }
    }

    /// <summary>
    /// Runs deferred after data binding. For each row it picks a tooltip for the status cell, turns
    /// description cells without a website into plain text cells, and sets the conda tooltip.
    /// Afterwards the status column is shown only if some row has a status to report, and the conda
    /// column only if some valid row can use conda.
    /// </summary>
    private void UpdateAdditionalColumns()
    {
      Boolean showStatusColumn = false;
      Boolean showCondaColumn = false;

      foreach (DataGridViewRow r in m_DataGridViewPackages.Rows)
      {
        PackageStatusCode generalStatus = (PackageStatusCode)Convert.ToInt32(r.Cells[GeneralStatusColumn.Index].Value);
        PackageStatusCode resolutionStatus = (PackageStatusCode)Convert.ToInt32(r.Cells[ResolutionStatusColumn.Index].Value);
        DataGridViewCell statusCell = r.Cells[GeneralStatusColumn.Index];
        DataGridViewCell condaEnabledCell = r.Cells[CondaEnabledColumn.Index];

        r.Cells[CondaEnabledColumn.Index].ReadOnly = false;

        // The branches are in priority order, so a row with both a general failure and a
        // resolution warning shows the general message.
        if (generalStatus == PackageStatusCode.PackageFailed || generalStatus == PackageStatusCode.MetaDataPelbeRexVersionMismatch)
        {
          r.Cells[CondaEnabledColumn.Index].ReadOnly = true;
          statusCell.ToolTipText = Convert.ToString(r.Cells[GeneralStatusMessageColumn.Index].Value);
          showStatusColumn = true;
        }
        else if (resolutionStatus == PackageStatusCode.PackageFailed || resolutionStatus == PackageStatusCode.MetaDataPelbeRexVersionMismatch)
        {
          statusCell.ToolTipText = Convert.ToString(r.Cells[ResolutionStatusMessageColumn.Index].Value);
          showStatusColumn = true;
        }
        else if (resolutionStatus == PackageStatusCode.SchemaWarningBenign || resolutionStatus == PackageStatusCode.SchemaWarningSevere)
        {
          statusCell.ToolTipText = Convert.ToString(r.Cells[ResolutionStatusMessageColumn.Index].Value);
          showStatusColumn = true;
        }
        else if (generalStatus == PackageStatusCode.Deprecated || generalStatus == PackageStatusCode.Outdated)
        {
          statusCell.ToolTipText = Convert.ToString(r.Cells[GeneralStatusMessageColumn.Index].Value);
          showStatusColumn = true;
        }

        // Packages without a website show their description as plain text
        if (r.Cells[WebsiteColumn.Index].Value == DBNull.Value)
        {
          // Replacing the link cell with a text box cell drops the link look; a click on it finds
          // a DBNull website and opens nothing.
          r.Cells[DescriptionColumn.Index] = new DataGridViewTextBoxCell();
        }

        if (generalStatus != PackageStatusCode.PackageFailed && generalStatus != PackageStatusCode.MetaDataPelbeRexVersionMismatch)
        {
          Boolean canUseConda = Convert.ToBoolean(r.Cells[CanUseCondaColumn.Index].Value);

          // This tooltip is set on every valid row whose package folder has no conda YAML file,
          // whether or not that row can use conda.
          if (!HasCondaYAMLFileInPackageFolder(r))
          {
            condaEnabledCell.ToolTipText = "This package relies on conda environment(s) from package dependencies.";
          }

          if (canUseConda)
          {
            showCondaColumn = true;
          }
        }
      }

      GeneralStatusColumn.Visible = showStatusColumn;
      CondaEnabledColumn.Visible = showCondaColumn;
      // Clearing the flag lets the next DataBindingComplete event queue another pass.
      m_InvalidPackageExist = false;
    }

    /// <summary>
    /// Locks conda cells right away, then queues UpdateAdditionalColumns through BeginInvoke so
    /// that it runs after the current binding work returns. The m_InvalidPackageExist flag stops a
    /// burst of binding events, such as those raised by a sort, from queuing more than one pass.
    /// </summary>
    private void DataBindingCompleteEvent(object sender, DataGridViewBindingCompleteEventArgs e)
    {
      // This event gets hit on appropriate data-bound events such as sort

      UpdateCondaCheckBoxes();

      if (m_InvalidPackageExist == false)
      {
        m_InvalidPackageExist = true;
        m_Session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(UpdateAdditionalColumns));
      }
    }

    private void CellContentClickEventHandler(object sender, DataGridViewCellEventArgs e)
    {
      // Handles clicks on the description link and on the conda check box

      if (e.ColumnIndex < 0 || e.RowIndex < 0)
      {
        return;
      }

      // The URL comes from the hidden WebsiteColumn of the same row; rows without one do nothing.
      if (e.ColumnIndex == DescriptionColumn.Index)
      {
        // The link column must handle the opening of links
        Int32 linkIndex = WebsiteColumn.Index;
        DataGridViewCell linkCell = m_DataGridViewPackages.Rows[e.RowIndex].Cells[linkIndex];

        if (linkCell.Value != System.DBNull.Value)
        {
          CoreFormsShared.LoadWebPage((String)linkCell.Value);
        }
      }
      else if (e.ColumnIndex == CondaEnabledColumn.Index)
      {
        // The CondaEnabled event must handle the setting of values and the updating of controls

        DataGridViewRow row = m_DataGridViewPackages.Rows[e.RowIndex];

        DataGridViewCell condaEnabledCell = row.Cells[CondaEnabledColumn.Index];
        DataGridViewCell canUseCondaCell = row.Cells[CanUseCondaColumn.Index];
        // Clicks are ignored on rows that cannot use conda and on rows whose conda cell
        // UpdateCondaCheckBoxes has locked.
        if (!Convert.ToBoolean(canUseCondaCell.Value))
        {
          return;
        }

        if (condaEnabledCell.ReadOnly == true)
        {
          return;
        }

        Package package = GetPackageFromRow(row);
        // Runs the conda install and environment dialogs. The stored check box value is not set
        // here; the Refresh that follows reloads it from the package state.
        Boolean result = HandleInstallCondaFromPackages(package);

        if (result == false)
        {
          // User doesn't want to install conda, abort the operation and don't update row, etc

          m_DataGridViewPackages.CancelEdit();
          return;
        }

        // Refresh
        Refresh();
      }
    }

    /// <summary>
    /// Creates a new PackageManager and asks it for the installed package matching the row's name
    /// and version strings. Every caller that needs a Package goes through here, including each
    /// paint of a conda cell.
    /// </summary>
    private Package GetPackageFromRow(DataGridViewRow row)
    {
      String name = Convert.ToString(row.Cells[NameColumn.Index].Value);
      String version = Convert.ToString(row.Cells[VersionColumn.Index].Value);
      PackageManager packageManager = new PackageManager();
      Package package = packageManager.GetInstalledPackage(name, version);
      return package;
    }

    /// <summary>
    /// Returns true if there is a conda yaml file found in the folder of the row's package
    /// </summary>
    /// <param name="row">The grid row</param>
    /// <returns>True if the row's package is valid and has a conda yaml file in its folder, false otherwise</returns>
    private Boolean HasCondaYAMLFileInPackageFolder(DataGridViewRow row)
    {
      // An invalid row (PackageFailed or MetaDataPelbeRexVersionMismatch) returns false before any
      // package lookup, so the lookup runs only for rows whose package loaded.
      PackageStatusCode generalStatus = (PackageStatusCode)Convert.ToInt32(row.Cells[GeneralStatusColumn.Index].Value);
      Boolean packageIsInvalid = generalStatus == PackageStatusCode.PackageFailed || generalStatus == PackageStatusCode.MetaDataPelbeRexVersionMismatch;

      if (packageIsInvalid)
      {
        return false;
      }

      // Check if the package has a condaenv.yml file in the package's folder. If not, return false
      return CoreShared.CondaYAMLFileExists(GetPackageFromRow(row));
    }

    /// <summary>
    /// Sets up conda for a newly added package where its conda installation or environment is missing
    /// </summary>
    /// <returns>True if the process completed, false if the process was aborted</returns>
    private Boolean ConfigureCondaForInstalledPackage(Package package)
    {
      // Two steps run in order. First, if the package's conda install is missing, the conda
      // location dialog must not be cancelled. Then, after checking again whether conda is
      // installed, a missing environment must be accepted in the environment dialog. Either
      // refusal returns false. If conda is still not detected after the first step, the
      // environment step is skipped and the result is true.
      if (CoreShared.IsPackageCondaInstallMissing(package, null) && !SetCondaOnPackageInstallation(package))
      {
        return false;
      }

      if (CoreShared.IsCondaInstalled(null) && CoreShared.IsPackageCondaEnvironmentMissing(package) && !CondaEnvCondaEnabled(this, package))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Handles the process of installing and configuring conda
    /// </summary>
    /// <returns>True if the process completed, false if the process was aborted</returns>
    private Boolean HandleInstallCondaFromPackages(Package package)
    {
      // Unlike ConfigureCondaForInstalledPackage, this shows the environment dialog whenever conda
      // counts as installed, not only when the environment is missing. A true result from the
      // location dialog counts as installed without checking again. The method returns true only
      // if the environment step returns true, and that step also needs a conda YAML file.
      Boolean condaInstalled = CoreShared.IsCondaInstalled(null);
      Boolean condaInstalledOrWarningOk = false;

      if (condaInstalled == false)
      {
        // Where is conda?
        bool result = SetCondaOnPackageInstallation(package);
        condaInstalled = result;
      }

      if (condaInstalled == true)
      {
        condaInstalledOrWarningOk = CondaEnvCondaEnabled(this, package);
      }

      return condaInstalledOrWarningOk;
    }

    /// <summary>
    /// Shows the conda update dialog for this one package. Cancel returns false. Yes sets the conda
    /// path to the default environment folder when no path is stored yet. Any other result returns
    /// true with nothing changed.
    /// </summary>
    private Boolean SetCondaOnPackageInstallation(Package package)
    {
      PackageCollection tempPackages = new PackageCollection();
      tempPackages.Add(package);
      PackageCollection packages = tempPackages;

      CondaUpdateForm condaUpdateForm = new CondaUpdateForm();
      condaUpdateForm.Initialize(packages);
      DialogResult result = condaUpdateForm.ShowDialog(this);
      if (result == DialogResult.Cancel)
      {
        // User cancelled out of dialog
        return false;
      }

      // User wants to set conda, set it up
      if (result == DialogResult.Yes)
      {
        if (String.IsNullOrEmpty(CoreShared.GetCondaPath()))
        {
          CoreShared.SetCondaPath(CoreShared.GetDefaultCondaEnvironmentFolder());
        }
      }

      return true;
    }

    /// <summary>
    /// Static, so it needs only the parent window. Without a conda YAML file it returns false and
    /// shows no dialog. Otherwise Cancel or No from the environment dialog returns false, and any
    /// other result returns true.
    /// </summary>
    private static bool CondaEnvCondaEnabled(IWin32Window parent, Package package)
    {
      // Present the user with the conda environments form
      PackageCollection tempPackages = new PackageCollection();
      tempPackages.Add(package);
      PackageCollection packages = tempPackages;

      if (CoreShared.CondaYAMLFileExists(package) == false)
      {
        return false;
      }

      CondaEnvForm condaEnvForm = new CondaEnvForm();
      condaEnvForm.Initialize(packages);
      DialogResult result = condaEnvForm.ShowDialog(parent);
      if (result == DialogResult.Cancel || result == DialogResult.No)
      {
        // User cancelled out of dialog
        return false;
      }

      return true;
    }

    /// <summary>
    /// Called after each install. It reads the newly installed package back from PackageManager,
    /// runs ConfigureCondaForInstalledPackage under a status message, and writes the outcome into
    /// the CondaEnabled cell of every row with the same name and version. An exception is shown to
    /// the user and leaves the outcome false. Each caller runs SelectExactPackageAndVersion next,
    /// which rebuilds the rows from the installed state.
    /// </summary>
    private void InstallCondaAndPackages(String name, String version)
    {
      PackageManager packageManager = new PackageManager();
      Package package = packageManager.GetInstalledPackage(name, version);

      Boolean userAppliedCondaFromPackageInstallation = false;

      try
      {
        // Update the progress/status message
        String message = String.Format(
          "Adding conda support for version '{0}' of Package '{1}'...",
          version,
          name
        );
        m_Session.SetStatusMessageWithEvents(message);
        userAppliedCondaFromPackageInstallation = ConfigureCondaForInstalledPackage(package);
      }
      catch (Exception e)
      {
        CoreFormsShared.ExceptionMessageBox(String.Format("Unable to add conda support for version '{0}' of Package '{1}'...", version, name), e);
      }
      finally
      {
        // Runs whether configuration succeeded, was refused or threw, so the status bar is cleared
        // in every case.
        m_Session.SetStatusMessage(null);

        foreach (DataGridViewRow r in m_DataGridViewPackages.Rows)
        {
          String rowName = (String)r.Cells[NameColumn.Index].Value;
          String rowVersion = (String)r.Cells[VersionColumn.Index].Value;
          if (rowName == name && rowVersion == version)
          {
            r.Cells[CondaEnabledColumn.Index].Value = userAppliedCondaFromPackageInstallation;
          }
        }
      }
    }

    /// <summary>
    /// Takes over painting for three columns. Each painted cell first gets its background, with the
    /// selected look when the row is selected. Cells left with Handled false are then painted as
    /// usual by the grid.
    /// </summary>
    private void CellPaintingHandler(object sender, DataGridViewCellPaintingEventArgs e)
    {
      // Draws the status images and the conda check boxes
      if (e.RowIndex < 0 || e.ColumnIndex < 0)
      {
        return;
      }

      if (e.ColumnIndex != GeneralStatusColumn.Index && e.ColumnIndex != ResolutionStatusColumn.Index && e.ColumnIndex != CondaEnabledColumn.Index)
      {
        return;
      }

      DataGridViewRow row = m_DataGridViewPackages.Rows[e.RowIndex];
      PackageStatusCode generalStatus = (PackageStatusCode)Convert.ToInt32(row.Cells[GeneralStatusColumn.Index].Value);
      PackageStatusCode resolutionStatus = (PackageStatusCode)Convert.ToInt32(row.Cells[ResolutionStatusColumn.Index].Value);
      e.PaintBackground(e.CellBounds, row.Selected);
      if (e.ColumnIndex == GeneralStatusColumn.Index)
      {
        // Centres the icon using the CheckBox1 image size and shifts it 2 pixels up and left. For
        // example, for a 35 by 22 cell at (0,0) and an image of 13 by 13, X = 0 + 17 - 6 - 2 = 9
        // and Y = 0 + 11 - 6 - 2 = 3.
        Int32 imageX = e.CellBounds.X + (e.CellBounds.Width / 2) - PelbeRex.Core.Forms.Properties.Resources.CheckBox1.Width / 2 - 2;
        Int32 imageY = e.CellBounds.Y + (e.CellBounds.Height / 2) - PelbeRex.Core.Forms.Properties.Resources.CheckBox1.Height / 2 - 2;
        // Same priority as the tooltips in UpdateAdditionalColumns: general failure, resolution
        // failure, benign schema warning (info icon), severe schema warning, then deprecated or
        // outdated.
        if (generalStatus == PackageStatusCode.PackageFailed || generalStatus == PackageStatusCode.MetaDataPelbeRexVersionMismatch)
        {
          e.Graphics.DrawImage(PelbeRex.Core.Forms.Properties.Resources.Error16x16, imageX, imageY);
        }
        else if (resolutionStatus == PackageStatusCode.PackageFailed || resolutionStatus == PackageStatusCode.MetaDataPelbeRexVersionMismatch)
        {
          e.Graphics.DrawImage(PelbeRex.Core.Forms.Properties.Resources.Error16x16, imageX, imageY);
        }
        else if (resolutionStatus == PackageStatusCode.SchemaWarningBenign)
        {
          e.Graphics.DrawImage(PelbeRex.Core.Forms.Properties.Resources.Info16x16, imageX, imageY);
        }
        else if (resolutionStatus == PackageStatusCode.SchemaWarningSevere)
        {
          e.Graphics.DrawImage(PelbeRex.Core.Forms.Properties.Resources.Warning16x16, imageX, imageY);
        }
        else if (generalStatus == PackageStatusCode.Deprecated || generalStatus == PackageStatusCode.Outdated)
        {
          e.Graphics.DrawImage(PelbeRex.Core.Forms.Properties.Resources.Warning16x16, imageX, imageY);
        }

        // Marked handled even when no icon applies, so the numeric status code is never drawn as
        // text.
        e.Handled = true;
      }

      if (e.ColumnIndex == CondaEnabledColumn.Index)
      {
        // Draw the state of the conda check box ourselves
        Boolean canUseConda = Convert.ToBoolean(row.Cells[CanUseCondaColumn.Index].Value);
        Boolean condaEnabled = Convert.ToBoolean(row.Cells[CondaEnabledColumn.Index].Value);
        Boolean hasCondaYAMLFile = HasCondaYAMLFileInPackageFolder(row);
        Boolean packageIsInvalid = generalStatus == PackageStatusCode.PackageFailed || generalStatus == PackageStatusCode.MetaDataPelbeRexVersionMismatch;

        Boolean isReadOnlyDueToMissingCondaYAMLAndExclusivelyForConda = false;

        // The box is locked by a missing environment only for a valid row that can use conda and
        // whose transformers are built only for conda.
        if (packageIsInvalid == false)
        {
          Package package = GetPackageFromRow(row);

          if (canUseConda == true)
          {
            if (CoreShared.OnlyUsesBuiltForConda(package))
            {
              isReadOnlyDueToMissingCondaYAMLAndExclusivelyForConda = CoreShared.IsPackageCondaEnvironmentMissing(package);
            }
          }
        }

        // These cells keep only the painted background, with no check box.
        if (!canUseConda || packageIsInvalid)
        {
          // Catch all for no-conda columns
          e.Handled = true;
          return;
        }

        // && binds tighter than ||, so this reads as (no YAML file and not enabled) or the
        // exclusive-conda lock. Any other combination with conda not enabled falls through
        // unhandled, and the grid draws its own editable check box.
        if (hasCondaYAMLFile == false && condaEnabled == false || isReadOnlyDueToMissingCondaYAMLAndExclusivelyForConda == true)
        {
          // Conda cannot be installed from this row, draw a disabled unchecked checkbox
          Int32 checkX = e.CellBounds.X + (e.CellBounds.Width / 2) - PelbeRex.Core.Forms.Properties.Resources.CheckBox1.Width / 2;
          Int32 checkY = e.CellBounds.Y + (e.CellBounds.Height / 2) - PelbeRex.Core.Forms.Properties.Resources.CheckBox1.Height / 2;
          Point checkPoint = new Point(checkX, checkY);
          CheckBoxRenderer.DrawCheckBox(e.Graphics, checkPoint, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedDisabled);
          e.Handled = true;
        }
        else if (canUseConda == true && condaEnabled == true)
        {
          // Conda enabled and provisioned - draw the checkbox and disable it
          Int32 checkX = e.CellBounds.X + (e.CellBounds.Width / 2) - PelbeRex.Core.Forms.Properties.Resources.CheckBox1.Width / 2;
          Int32 checkY = e.CellBounds.Y + (e.CellBounds.Height / 2) - PelbeRex.Core.Forms.Properties.Resources.CheckBox1.Height / 2;
          Point checkPoint = new Point(checkX, checkY);
          CheckBoxRenderer.DrawCheckBox(e.Graphics, checkPoint, System.Windows.Forms.VisualStyles.CheckBoxState.CheckedDisabled);
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Decides whether deleting this package should offer to remove its conda environment. It
    /// returns false when the package does not use conda or its environment is already missing, and
    /// true when BuiltForPackages lists at most one package. Otherwise it returns false as soon as
    /// an installed package named in BuiltForPackages shares an environment with this one, and true
    /// if none does.
    /// </summary>
    private static Boolean IsThisTheOnlyConda(Package package)
    {
      if (!CoreShared.PackageUsesConda(package))
      {
        return false;
      }

      // Check to see if there are other conda-enabled packages with the same env remaining

      if (CoreShared.IsPackageCondaEnvironmentMissing(package))
      {
        return false;
      }

      if (package.BuiltForPackages.Count <= 1)
      {
        return true;
      }

      foreach (Package thisPackage in new PackageManager().GetInstalledPackages())
      {
        if (package.BuiltForPackages.Contains(thisPackage.Name))
        {
          // Check this package to see if it has a conda env with the same version

          foreach (TransformerMetaData transformerMd in package.TransformerMetaData)
          {
            // An environment counts as shared only when both condaEnv and condaEnvVersion match.
            // For example, env "x" version "1" against env "x" version "1" returns false, while
            // env "x" version "2" does not match.
            String mdEnv = transformerMd.Properties["condaEnv"].Value;
            String mdEnvVersion = transformerMd.Properties["condaEnvVersion"].Value;

            foreach (TransformerMetaData thisTransformerMenaData in thisPackage.TransformerMetaData)
            {
              String thisMdEnv = thisTransformerMenaData.Properties["condaEnv"].Value;
              String thisMdEnvVersion = thisTransformerMenaData.Properties["condaEnvVersion"].Value;

              if (mdEnv == thisMdEnv && mdEnvVersion == thisMdEnvVersion)
              {
                return false;
              }
            }
          }
        }
      }

      return true;
    }
    #endregion

    #region Private methods (add packages)
    /// <summary>
    /// GetAddPackage returns null when the user picks nothing. A name and version pair that is
    /// already installed is rejected before the download. A false result from
    /// TryInstallPackageFromWeb returns early, and the finally block still clears the status
    /// message. On success the method goes on to conda setup and then selects the new row.
    /// </summary>
    private void AddPackageFromServer(Object sender, EventArgs e)
    {
      PackageManager packageManager = new PackageManager();
      Package package = CoreFormsShared.GetAddPackage(m_Session, this.FindForm());

      if (package == null)
      {
        return;
      }

      if (packageManager.IsPackageInstalled(package.Name, package.Version) == true)
      {
        CoreFormsShared.ApplicationMessageBox("Version '{0}' of Package '{1}' has already been added.", MessageBoxButtons.OK, package.Version, package.Name);
        return;
      }

      try
      {
        // Update the progress/status message
        String message = String.Format(
          "Installing package: {0} [{1}]",
          package.Name,
          package.Version
        );
        m_Session.SetStatusMessageWithEvents(message);

        if (CoreFormsShared.TryInstallPackageFromWeb(package, this) == false)
        {
          return;
        }
      }
      finally
      {
        m_Session.SetStatusMessage(null);
      }

      InstallCondaAndPackages(package.Name, package.Version);
      SelectExactPackageAndVersion(package.Name, package.Version);
    }

    /// <summary>
    /// Loads the chosen folder before installing it, so a package that fails to load, or one
    /// already installed, stops here with a message.
    /// </summary>
    private void AddPackageFromFolder(Object sender, EventArgs e)
    {
      PackageManager packageManager = new PackageManager();

      FolderBrowserDialog fbdPackage = new FolderBrowserDialog();
      fbdPackage.SelectedPath = GetCurrentAddPackageFolder();
      if (fbdPackage.ShowDialog(this) != DialogResult.OK)
      {
        return;
      }

      Package package = PackageManager.TryLoadPackage(fbdPackage.SelectedPath, false);
      if (package.GeneralStatus.Code == PackageStatusCode.PackageFailed)
      {
        CoreFormsShared.ErrorMessageBox("The Package could not be loaded. More information:" + Environment.NewLine + Environment.NewLine + package.GeneralStatus.Message);
        return;
      }

      if (packageManager.IsPackageInstalled(package.Name, package.Version) == true)
      {
        CoreFormsShared.ApplicationMessageBox("Version '{0}' of Package '{1}' has already been added.", MessageBoxButtons.OK, package.Version, package.Name);
        return;
      }

      using (new HourGlass())
      {
        try
        {
          // An install exception is shown in a message box, and the method then continues with the
          // conda step and selection.
          packageManager.InstallFromFolder(fbdPackage.SelectedPath, true);
        }
        catch (Exception ex)
        {
          String folderName = Path.GetFileName(fbdPackage.SelectedPath);
          CoreFormsShared.ExceptionMessageBox("Unable to add Package from folder: {0}", ex, folderName);
        }
      }

      InstallCondaAndPackages(package.Name, package.Version);
      // Stores the parent of the chosen folder, so the next dialog opens beside that folder rather
      // than inside it.
      SetCurrentAddPackageFolder(Path.GetDirectoryName(fbdPackage.SelectedPath));
      SelectExactPackageAndVersion(package.Name, package.Version);
    }

    /// <summary>
    /// Reads only the package metadata first, so an unreadable file, or a name and version already
    /// installed, stops before any install.
    /// </summary>
    private void AddPackageFromFile(Object sender, EventArgs e)
    {
      PackageManager packageManager = new PackageManager();

      OpenFileDialog diaPackageFile = new OpenFileDialog();
      diaPackageFile.Filter = "PelbeRex Package (*.ssimpkg)|*.ssimpkg|All Files (*.*)|*.*";

      diaPackageFile.InitialDirectory = GetCurrentAddPackageFolder();
      if (diaPackageFile.ShowDialog(this) != DialogResult.OK)
      {
        return;
      }

      // Pull the Name and Version number off the file to verify the validity
      PackageMetaData fileMetaData;

      try
      {
        fileMetaData = PackageManager.GetPackageMetaData(diaPackageFile.FileName);
      }
      catch (Exception ex)
      {
        CoreFormsShared.ExceptionMessageBox("The file is not a valid PelbeRex Package.", ex);
        return;
      }

      // Check whether package was already installed
      if (packageManager.IsPackageInstalled(fileMetaData.Name, fileMetaData.Version) == true)
      {
        CoreFormsShared.ApplicationMessageBox("Version '{0}' of Package '{1}' has already been added.", MessageBoxButtons.OK, fileMetaData.Version, fileMetaData.Name);
        return;
      }

      using (new HourGlass())
      {
        try
        {
          packageManager.InstallFromFile(diaPackageFile.FileName, true);
        }
        catch (Exception ex)
        {
          String fileName = Path.GetFileName(diaPackageFile.FileName);
          CoreFormsShared.ExceptionMessageBox("Unable to install Package: {0}", ex, fileName);
        }
      }

      InstallCondaAndPackages(fileMetaData.Name, fileMetaData.Version);
      // Remembers the file's folder as the start folder for the next dialog.
      SetCurrentAddPackageFolder(Path.GetDirectoryName(diaPackageFile.FileName));
      SelectExactPackageAndVersion(fileMetaData.Name, fileMetaData.Version);
    }
    #endregion

    #region Private methods (delete packages)

    /// <summary>
    /// Refuses to run while another process of this program exists. For each selected row it skips
    /// packages the main form's library contains and asks for confirmation. For valid packages
    /// where IsThisTheOnlyConda holds, it also asks whether to remove the conda environment, which
    /// is then removed before the package. After the loop the table is rebuilt once.
    /// </summary>
    private void DeletePackage(Object sender, EventArgs e)
    {
      PackageManager packageManager = new PackageManager();
      Library library = m_MainForm.GetLibrary();

      if (IsMoreThanOneApplicationInstanceRunning())
      {
        CoreFormsShared.InformationMessageBox("A Package cannot be deleted when multiple instances of PelbeRex are running." +
          " Please close all other instances of PelbeRex and try again.");
        return;
      }

      foreach (DataGridViewRow row in m_DataGridViewPackages.SelectedRows)
      {
        String name = Convert.ToString(row.Cells[NameColumn.Index].Value);
        String version = Convert.ToString(row.Cells[VersionColumn.Index].Value);
        PackageStatusCode generalStatus = (PackageStatusCode)Convert.ToInt32(row.Cells[GeneralStatusColumn.Index].Value);

        // A null library means no in-use check, so every confirmed package is removed.
        if (library != null && library.ContainsPackage(name, version))
        {
          CoreFormsShared.InformationMessageBox("The '{0} v{1}' Package is in use and cannot be removed at this time.  ", new object[] { name, version });
        }
        else
        {
          if (CoreFormsShared.ApplicationMessageBox(String.Format(CultureInfo.InvariantCulture, "Are you sure you want to delete the '{0}' package v{1}?", name, version), MessageBoxButtons.YesNo) == DialogResult.Yes)
          {
            Boolean removeConda = false;
            // Invalid rows skip the package lookup and the conda question.
            if (generalStatus != PackageStatusCode.PackageFailed && generalStatus != PackageStatusCode.MetaDataPelbeRexVersionMismatch)
            {
              Package package = GetPackageFromRow(row);
              if (IsThisTheOnlyConda(package))
              {
                // The package uses conda, but only hit this block if this is the only conda environment remaining
                // Check with the user to see if they want to remove conda as well

                if (CoreFormsShared.ApplicationMessageBox(String.Format(CultureInfo.InvariantCulture, "Would you like to remove the conda environment for '{0}' package v{1}?", name, version), MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                  removeConda = true;
                }
              }
            }

            try
            {
              using (new HourGlass())
              {
                Application.UseWaitCursor = true;

                if (removeConda == true)
                {
                  // Remove conda env for package
                  Package package = GetPackageFromRow(row);

                  // Update the progress/status message
                  String removeCondaMessage = String.Format(CultureInfo.InvariantCulture, "Removing conda environment for '{0}' v{1}", name, version);
                  m_Session.Application.SetStatusMessageWithEvents(removeCondaMessage);

                  CoreShared.RemoveCondaEnvironmentOnPackageRemoval(package);
                }

                // Update the progress/status message
                String message = String.Format(CultureInfo.InvariantCulture, "Removing Package '{0}' v{1}", name, version);
                m_Session.Application.SetStatusMessageWithEvents(message);

                packageManager.RemoveInstalledPackage(name, version);
              }
            }
            catch (Exception ex)
            {
              // On failure the package manager's queue is cleared, and the loop continues with the
              // next selected row.
              CoreFormsShared.UnhandledException(this, String.Format(CultureInfo.InvariantCulture, "The package '{0}' could not be removed.", name), ex);
              packageManager.ClearPackageQueue();
            }
            finally
            {
              // Resets the status message and wait cursor after each confirmed removal attempt,
              // whether or not it succeeded.
              m_Session.Application.SetStatusMessageWithEvents(null);
              Application.UseWaitCursor = false;
            }
          }
        }
      }

      // Rebuilds the rows, which drops removed packages and reloads the conda state.
      Refresh();
    }
    #endregion

    #region Private methods (helpers)
    /// <summary>
    /// Counts processes whose name equals the entry assembly's file name without its extension.
    /// This process is one of them, so a count above one means another instance is running.
    /// Processes with a different executable name are not counted.
    /// </summary>
    private Boolean IsMoreThanOneApplicationInstanceRunning()
    {
      String procName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

      Process[] processList = Process.GetProcessesByName(procName);

      int count = 0;

      foreach (Process item in processList)
      {
        count++;
      }

      return count > 1;
    }
    #endregion

    #region Component designer

    /// <summary>
    /// Disposes the designer container only when called from Dispose rather than from a finalizer,
    /// then lets the base class release the rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The grid holds eleven columns, of which the status icon, name, version,
    /// description and conda columns start visible; the hidden ones carry the values the event
    /// handlers read. Each column's DataPropertyName equals its Name, which is how the table
    /// columns bind to them.
    /// </summary>
    private void InitializeComponent()
    {
      DataGridViewCellStyle columnHeadersStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle rowsCellStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle generalStatusStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle generalStatusMessageStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle resolutionStatusStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle resolutionStatusMessageStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle websiteStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle nameStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle versionStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle descriptionStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle fullPathStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle condaEnabledStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle canUseCondaStyle = new DataGridViewCellStyle();
      this.gridPanel = new BasePanel();
      this.m_DataGridViewPackages = new BaseDataGridView();
      this.m_DeleteButton = new Button();
      this.m_ToolStripOptions = new ToolStrip();
      this.m_ButtonAddFile = new ToolStripButton();
      this.m_ButtonAddFolder = new ToolStripButton();
      this.m_ButtonAddServer = new ToolStripButton();
      this.GeneralStatusColumn = new DataGridViewTextBoxColumn();
      this.GeneralStatusMessageColumn = new DataGridViewTextBoxColumn();
      this.ResolutionStatusColumn = new DataGridViewTextBoxColumn();
      this.ResolutionStatusMessageColumn = new DataGridViewTextBoxColumn();
      this.WebsiteColumn = new DataGridViewTextBoxColumn();
      this.NameColumn = new DataGridViewTextBoxColumn();
      this.VersionColumn = new DataGridViewTextBoxColumn();
      this.DescriptionColumn = new DataGridViewLinkColumn();
      this.FullPathColumn = new DataGridViewTextBoxColumn();
      this.CondaEnabledColumn = new DataGridViewCheckBoxColumn();
      this.CanUseCondaColumn = new DataGridViewComboBoxColumn();
      this.gridPanel.SuspendLayout();
      ((ISupportInitialize)this.m_DataGridViewPackages).BeginInit();
      this.m_ToolStripOptions.SuspendLayout();
      this.SuspendLayout();
      //
      // gridPanel
      //
      this.gridPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.gridPanel.BackColor = SystemColors.Control;
      this.gridPanel.BorderColor = Color.FromArgb(198, 197, 216);
      this.gridPanel.Controls.Add(this.m_DataGridViewPackages);
      this.gridPanel.Location = new Point(8, 8);
      this.gridPanel.Name = "PanelPackagesGrid";
      this.gridPanel.PaintBottomBorder = false;
      this.gridPanel.PaintLeftBorder = false;
      this.gridPanel.PaintRightBorder = false;
      this.gridPanel.PaintTopBorder = false;
      this.gridPanel.Size = new Size(684, 298);
      this.gridPanel.TabIndex = 19;
      //
      // m_DataGridViewPackages
      //
      this.m_DataGridViewPackages.AllowUserToAddRows = false;
      this.m_DataGridViewPackages.AllowUserToDeleteRows = false;
      this.m_DataGridViewPackages.AllowUserToResizeRows = false;
      this.m_DataGridViewPackages.ApplyFocusColors = true;
      this.m_DataGridViewPackages.BackgroundColor = Color.FromArgb(243, 242, 240);
      this.m_DataGridViewPackages.BorderStyle = BorderStyle.None;
      this.m_DataGridViewPackages.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
      columnHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
      columnHeadersStyle.BackColor = SystemColors.Control;
      columnHeadersStyle.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      columnHeadersStyle.ForeColor = SystemColors.WindowText;
      columnHeadersStyle.SelectionBackColor = SystemColors.Highlight;
      columnHeadersStyle.SelectionForeColor = SystemColors.HighlightText;
      columnHeadersStyle.WrapMode = DataGridViewTriState.False;
      this.m_DataGridViewPackages.ColumnHeadersDefaultCellStyle = columnHeadersStyle;
      this.m_DataGridViewPackages.ColumnHeadersHeight = 22;
      this.m_DataGridViewPackages.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
      this.m_DataGridViewPackages.Columns.AddRange(new DataGridViewColumn[] {
        this.GeneralStatusColumn,
        this.GeneralStatusMessageColumn,
        this.ResolutionStatusColumn,
        this.ResolutionStatusMessageColumn,
        this.WebsiteColumn,
        this.NameColumn,
        this.VersionColumn,
        this.DescriptionColumn,
        this.FullPathColumn,
        this.CondaEnabledColumn,
        this.CanUseCondaColumn });
      defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
      defaultCellStyle.BackColor = SystemColors.Window;
      defaultCellStyle.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      defaultCellStyle.ForeColor = Color.Black;
      defaultCellStyle.SelectionBackColor = Color.FromArgb(232, 232, 232);
      defaultCellStyle.SelectionForeColor = Color.Black;
      defaultCellStyle.WrapMode = DataGridViewTriState.False;
      this.m_DataGridViewPackages.DefaultCellStyle = defaultCellStyle;
      this.m_DataGridViewPackages.Dock = DockStyle.Fill;
      this.m_DataGridViewPackages.EditMode = DataGridViewEditMode.EditOnKeystroke;
      this.m_DataGridViewPackages.GridColor = Color.FromArgb(208, 215, 229);
      this.m_DataGridViewPackages.IsReadOnly = false;
      this.m_DataGridViewPackages.Location = new Point(0, 0);
      this.m_DataGridViewPackages.Margin = new Padding(2);
      this.m_DataGridViewPackages.MultiSelect = false;
      this.m_DataGridViewPackages.Name = "DataGridViewPackages";
      this.m_DataGridViewPackages.RowHeadersVisible = false;
      this.m_DataGridViewPackages.RowHeadersWidth = 40;
      rowsCellStyle.ForeColor = Color.Black;
      rowsCellStyle.SelectionBackColor = Color.FromArgb(232, 232, 232);
      rowsCellStyle.SelectionForeColor = Color.Black;
      this.m_DataGridViewPackages.RowsDefaultCellStyle = rowsCellStyle;
      this.m_DataGridViewPackages.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      this.m_DataGridViewPackages.Size = new Size(684, 298);
      this.m_DataGridViewPackages.TabIndex = 0;
      this.m_DataGridViewPackages.CellContentClick += new DataGridViewCellEventHandler(this.CellContentClickEventHandler);
      this.m_DataGridViewPackages.CellPainting += new DataGridViewCellPaintingEventHandler(this.CellPaintingHandler);
      this.m_DataGridViewPackages.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.DataBindingCompleteEvent);
      //
      // m_DeleteButton
      //
      this.m_DeleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.m_DeleteButton.Location = new Point(618, 311);
      this.m_DeleteButton.Name = "ButtonDelete";
      this.m_DeleteButton.Size = new Size(75, 23);
      this.m_DeleteButton.TabIndex = 1;
      this.m_DeleteButton.Text = "Delete...";
      this.m_DeleteButton.UseVisualStyleBackColor = true;
      this.m_DeleteButton.Click += new EventHandler(this.DeletePackage);
      //
      // m_ToolStripOptions
      //
      this.m_ToolStripOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.m_ToolStripOptions.BackColor = Color.White;
      this.m_ToolStripOptions.Dock = DockStyle.None;
      this.m_ToolStripOptions.GripStyle = ToolStripGripStyle.Hidden;
      this.m_ToolStripOptions.ImageScalingSize = new Size(20, 20);
      this.m_ToolStripOptions.Items.AddRange(new ToolStripItem[] {
        this.m_ButtonAddFile,
        this.m_ButtonAddFolder,
        this.m_ButtonAddServer });
      this.m_ToolStripOptions.Location = new Point(6, 311);
      this.m_ToolStripOptions.Name = "ToolstripOptions";
      this.m_ToolStripOptions.RenderMode = ToolStripRenderMode.System;
      this.m_ToolStripOptions.Size = new Size(403, 25);
      this.m_ToolStripOptions.TabIndex = 0;
      this.m_ToolStripOptions.Text = "ToolStripAdd";
      //
      // m_ButtonAddFile
      //
      this.m_ButtonAddFile.Alignment = ToolStripItemAlignment.Right;
      this.m_ButtonAddFile.Image = PelbeRex.Studio.Properties.Resources.AddFile;
      this.m_ButtonAddFile.ImageScaling = ToolStripItemImageScaling.None;
      this.m_ButtonAddFile.ImageTransparentColor = Color.Magenta;
      this.m_ButtonAddFile.Name = "ButtonAddFile";
      this.m_ButtonAddFile.Size = new Size(117, 22);
      this.m_ButtonAddFile.Text = "Install from File...";
      this.m_ButtonAddFile.TextImageRelation = TextImageRelation.TextBeforeImage;
      this.m_ButtonAddFile.ToolTipText = "Install Package from File";
      this.m_ButtonAddFile.Click += new EventHandler(this.AddPackageFromFile);
      //
      // m_ButtonAddFolder
      //
      this.m_ButtonAddFolder.Alignment = ToolStripItemAlignment.Right;
      this.m_ButtonAddFolder.Image = PelbeRex.Studio.Properties.Resources.AddFolder;
      this.m_ButtonAddFolder.ImageScaling = ToolStripItemImageScaling.None;
      this.m_ButtonAddFolder.ImageTransparentColor = Color.Magenta;
      this.m_ButtonAddFolder.Margin = new Padding(0, 1, 10, 2);
      this.m_ButtonAddFolder.Name = "ButtonAddFolder";
      this.m_ButtonAddFolder.Size = new Size(132, 22);
      this.m_ButtonAddFolder.Text = "Install from Folder...";
      this.m_ButtonAddFolder.TextImageRelation = TextImageRelation.TextBeforeImage;
      this.m_ButtonAddFolder.ToolTipText = "Install Package from Folder";
      this.m_ButtonAddFolder.Click += new EventHandler(this.AddPackageFromFolder);
      //
      // m_ButtonAddServer
      //
      this.m_ButtonAddServer.Alignment = ToolStripItemAlignment.Right;
      this.m_ButtonAddServer.Image = PelbeRex.Studio.Properties.Resources.AddServer;
      this.m_ButtonAddServer.ImageScaling = ToolStripItemImageScaling.None;
      this.m_ButtonAddServer.ImageTransparentColor = Color.Magenta;
      this.m_ButtonAddServer.Margin = new Padding(0, 1, 10, 2);
      this.m_ButtonAddServer.Name = "ButtonAddServer";
      this.m_ButtonAddServer.Size = new Size(131, 22);
      this.m_ButtonAddServer.Text = "Install from Server...";
      this.m_ButtonAddServer.TextImageRelation = TextImageRelation.TextBeforeImage;
      this.m_ButtonAddServer.ToolTipText = "Install Package from Server";
      this.m_ButtonAddServer.Click += new EventHandler(this.AddPackageFromServer);
      //
      // GeneralStatusColumn
      //
      this.GeneralStatusColumn.DataPropertyName = "GeneralStatusColumn";
      generalStatusStyle.ForeColor = Color.Black;
      generalStatusStyle.SelectionForeColor = Color.Black;
      this.GeneralStatusColumn.DefaultCellStyle = generalStatusStyle;
      this.GeneralStatusColumn.HeaderText = "";
      this.GeneralStatusColumn.MinimumWidth = 35;
      this.GeneralStatusColumn.Name = "GeneralStatusColumn";
      this.GeneralStatusColumn.ReadOnly = true;
      this.GeneralStatusColumn.Width = 35;
      //
      // GeneralStatusMessageColumn
      //
      this.GeneralStatusMessageColumn.DataPropertyName = "GeneralStatusMessageColumn";
      generalStatusMessageStyle.ForeColor = Color.Black;
      generalStatusMessageStyle.SelectionForeColor = Color.Black;
      this.GeneralStatusMessageColumn.DefaultCellStyle = generalStatusMessageStyle;
      this.GeneralStatusMessageColumn.HeaderText = "GeneralStatusMessage";
      this.GeneralStatusMessageColumn.MinimumWidth = 6;
      this.GeneralStatusMessageColumn.Name = "GeneralStatusMessageColumn";
      this.GeneralStatusMessageColumn.ReadOnly = true;
      this.GeneralStatusMessageColumn.Visible = false;
      this.GeneralStatusMessageColumn.Width = 125;
      //
      // ResolutionStatusColumn
      //
      this.ResolutionStatusColumn.DataPropertyName = "ResolutionStatusColumn";
      resolutionStatusStyle.ForeColor = Color.Black;
      resolutionStatusStyle.SelectionForeColor = Color.Black;
      this.ResolutionStatusColumn.DefaultCellStyle = resolutionStatusStyle;
      this.ResolutionStatusColumn.HeaderText = "ResolutionStatus";
      this.ResolutionStatusColumn.MinimumWidth = 6;
      this.ResolutionStatusColumn.Name = "ResolutionStatusColumn";
      this.ResolutionStatusColumn.ReadOnly = true;
      this.ResolutionStatusColumn.Visible = false;
      this.ResolutionStatusColumn.Width = 125;
      //
      // ResolutionStatusMessageColumn
      //
      this.ResolutionStatusMessageColumn.DataPropertyName = "ResolutionStatusMessageColumn";
      resolutionStatusMessageStyle.ForeColor = Color.Black;
      resolutionStatusMessageStyle.SelectionForeColor = Color.Black;
      this.ResolutionStatusMessageColumn.DefaultCellStyle = resolutionStatusMessageStyle;
      this.ResolutionStatusMessageColumn.HeaderText = "ResolutionStatusMessage";
      this.ResolutionStatusMessageColumn.MinimumWidth = 6;
      this.ResolutionStatusMessageColumn.Name = "ResolutionStatusMessageColumn";
      this.ResolutionStatusMessageColumn.ReadOnly = true;
      this.ResolutionStatusMessageColumn.Visible = false;
      this.ResolutionStatusMessageColumn.Width = 125;
      //
      // WebsiteColumn
      //
      this.WebsiteColumn.DataPropertyName = "WebsiteColumn";
      websiteStyle.ForeColor = Color.Black;
      websiteStyle.SelectionForeColor = Color.Black;
      this.WebsiteColumn.DefaultCellStyle = websiteStyle;
      this.WebsiteColumn.HeaderText = "Website";
      this.WebsiteColumn.MinimumWidth = 6;
      this.WebsiteColumn.Name = "WebsiteColumn";
      this.WebsiteColumn.ReadOnly = true;
      this.WebsiteColumn.Visible = false;
      this.WebsiteColumn.Width = 125;
      //
      // NameColumn
      //
      this.NameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      this.NameColumn.DataPropertyName = "NameColumn";
      nameStyle.ForeColor = Color.Black;
      nameStyle.SelectionForeColor = Color.Black;
      this.NameColumn.DefaultCellStyle = nameStyle;
      this.NameColumn.FillWeight = 15F;
      this.NameColumn.HeaderText = "Name";
      this.NameColumn.MinimumWidth = 6;
      this.NameColumn.Name = "NameColumn";
      this.NameColumn.ReadOnly = true;
      //
      // VersionColumn
      //
      this.VersionColumn.DataPropertyName = "VersionColumn";
      versionStyle.ForeColor = Color.Black;
      versionStyle.SelectionForeColor = Color.Black;
      this.VersionColumn.DefaultCellStyle = versionStyle;
      this.VersionColumn.FillWeight = 10F;
      this.VersionColumn.HeaderText = "Version";
      this.VersionColumn.MinimumWidth = 75;
      this.VersionColumn.Name = "VersionColumn";
      this.VersionColumn.ReadOnly = true;
      this.VersionColumn.Width = 75;
      //
      // DescriptionColumn
      //
      this.DescriptionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      this.DescriptionColumn.DataPropertyName = "DescriptionColumn";
      descriptionStyle.ForeColor = Color.Black;
      descriptionStyle.SelectionForeColor = Color.Black;
      this.DescriptionColumn.DefaultCellStyle = descriptionStyle;
      this.DescriptionColumn.FillWeight = 75F;
      this.DescriptionColumn.HeaderText = "Description";
      this.DescriptionColumn.MinimumWidth = 6;
      this.DescriptionColumn.Name = "DescriptionColumn";
      this.DescriptionColumn.ReadOnly = true;
      this.DescriptionColumn.Resizable = DataGridViewTriState.True;
      this.DescriptionColumn.SortMode = DataGridViewColumnSortMode.Automatic;
      //
      // FullPathColumn
      //
      this.FullPathColumn.DataPropertyName = "FullPathColumn";
      fullPathStyle.ForeColor = Color.Black;
      fullPathStyle.SelectionForeColor = Color.Black;
      this.FullPathColumn.DefaultCellStyle = fullPathStyle;
      this.FullPathColumn.HeaderText = "FullPath";
      this.FullPathColumn.MinimumWidth = 6;
      this.FullPathColumn.Name = "FullPathColumn";
      this.FullPathColumn.ReadOnly = true;
      this.FullPathColumn.Visible = false;
      this.FullPathColumn.Width = 125;
      //
      // CondaEnabledColumn
      //
      this.CondaEnabledColumn.DataPropertyName = "CondaEnabledColumn";
      condaEnabledStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
      condaEnabledStyle.ForeColor = Color.Black;
      condaEnabledStyle.NullValue = false;
      condaEnabledStyle.SelectionForeColor = Color.Black;
      this.CondaEnabledColumn.DefaultCellStyle = condaEnabledStyle;
      this.CondaEnabledColumn.HeaderText = "Conda";
      this.CondaEnabledColumn.MinimumWidth = 75;
      this.CondaEnabledColumn.Name = "CondaEnabledColumn";
      this.CondaEnabledColumn.Resizable = DataGridViewTriState.True;
      this.CondaEnabledColumn.SortMode = DataGridViewColumnSortMode.Automatic;
      this.CondaEnabledColumn.Width = 75;
      //
      // CanUseCondaColumn
      //
      this.CanUseCondaColumn.DataPropertyName = "CanUseCondaColumn";
      canUseCondaStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
      canUseCondaStyle.ForeColor = Color.Black;
      canUseCondaStyle.NullValue = false;
      canUseCondaStyle.SelectionForeColor = Color.Black;
      this.CanUseCondaColumn.DefaultCellStyle = canUseCondaStyle;
      this.CanUseCondaColumn.HeaderText = "CanUseCondaColumn";
      this.CanUseCondaColumn.MinimumWidth = 6;
      this.CanUseCondaColumn.Name = "CanUseCondaColumn";
      this.CanUseCondaColumn.ReadOnly = true;
      this.CanUseCondaColumn.Resizable = DataGridViewTriState.True;
      this.CanUseCondaColumn.SortMode = DataGridViewColumnSortMode.Automatic;
      this.CanUseCondaColumn.Visible = false;
      this.CanUseCondaColumn.Width = 125;
      //
      // LocalPackagesView
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.White;
      this.Controls.Add(this.m_DeleteButton);
      this.Controls.Add(this.gridPanel);
      this.Controls.Add(this.m_ToolStripOptions);
      this.Margin = new Padding(2);
      this.Name = "LocalPackagesView";
      this.Size = new Size(700, 338);
      this.gridPanel.ResumeLayout(false);
      ((ISupportInitialize)this.m_DataGridViewPackages).EndInit();
      this.m_ToolStripOptions.ResumeLayout(false);
      this.m_ToolStripOptions.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
