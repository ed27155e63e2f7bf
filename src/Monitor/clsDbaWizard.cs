/*
 * Runs a database migration wizard and reports its progress through a BackgroundWorker. It has
 * four public paths: clearing the stored database choice, switching the active database, filling a
 * ListView with migration steps, and running those steps. Steps are strings such as "CREATEDBA",
 * "INITIALIZE", "TABLE-name" and "FOLDER-path"; funcLoadTasksAsync writes them as item Tags and
 * funcExecuteMigrationAsync parses the same forms. Each step's position in the list is its row
 * index in every progress report. Every report is a clsObjWorker passed to the worker given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Linq;


namespace Monitor
{
  /// <summary>
  /// Keeps only the worker as state; each method creates its own clsDbaFactory, clsDataConfig and
  /// database objects for the call.
  /// </summary>
  public class clsDbaWizard
  {
    /// <summary>
    /// Payload of every ReportProgress call: a row index, an image index and a status text. Image 1
    /// goes with "Processando tarefa ...", 2 with the success text, 3 with an error and 4 with a
    /// warning. Reports raised from migration events leave ObjImgIndex at 0 and ObjclsReturn null.
    /// </summary>
    public class clsObjWorker
    {
      public clsReturn ObjclsReturn;
      public int ObjImgIndex = 0;
      public string OjbMessage = null;
      public int ObjListIndex = 0;
    }

    /// <summary>
    /// Every progress report goes through this worker; BackgroundWorker.ReportProgress throws
    /// InvalidOperationException unless WorkerReportsProgress is true.
    /// </summary>
    System.ComponentModel.BackgroundWorker _clsBackWorker;

    public clsDbaWizard(System.ComponentModel.BackgroundWorker pclsBackWorker)
    {
      this._clsBackWorker = pclsBackWorker;
    }

    /// <summary>
    /// Clears the stored database choice and reinitializes whatever database the factory then
    /// returns, recording its type in the config. Both config updates sit in empty catch blocks, so
    /// ActionDone is set even when they fail; only a failure in the registry writes or in
    /// funcClearBuffer ends up in the result.
    /// </summary>
    public async System.Threading.Tasks.Task<clsReturn> funcSetLocalDbaAsync()
    {
      clsReturn varclsReturnFunc = new clsReturn();

      try
      {
        try
        {
          // Only stamps DateModified before the registry values are cleared; a failure here is
          // ignored.
          var varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync();

          varclsConfig.DateModified = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
          await new clsDataConfig().funcUpdateAsync(varclsConfig);
        }
        catch
        {
        }

        // Each of the three values is written for both values of the flag, so neither copy keeps
        // the old setting.
        clsFunction.funcSetRegisterValue("DbaConStr", "", true);
        clsFunction.funcSetRegisterValue("DbaConStr", "", false);

        clsFunction.funcSetRegisterValue("DbaType", "", true);
        clsFunction.funcSetRegisterValue("DbaType", "", false);

        clsFunction.funcSetRegisterValue("DbaName", "", true);
        clsFunction.funcSetRegisterValue("DbaName", "", false);

        // Called after the registry writes and before funcGetClass below, the same order
        // funcSwitchDatabaseAsync uses.
        new clsDbaFactory().funcClearBuffer();

        try
        {
          var varclsDataBase = new clsDbaFactory().funcGetClass();

          // Called with the same arguments as the INITIALIZE step in funcExecuteMigrationAsync.
          await varclsDataBase.funcInitializeAsync(true, false);

          var varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync();

          // The stored type comes from the database object, not from the cleared registry value.
          varclsConfig.DbaType = varclsDataBase.funcGetDbaType();
          varclsConfig.DateModified = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
          await new clsDataConfig().funcUpdateAsync(varclsConfig);
        }
        catch
        {
        }

        varclsReturnFunc.ActionDone = true;
      }
      catch (Exception ex)
      {
        varclsReturnFunc.AddException(ex);
      }

      return varclsReturnFunc;
    }

    /// <summary>
    /// Makes pDbaType and pDbaName the active database. It builds and encrypts a connection string,
    /// writes it with the type and name to the registry, and copies the connection fields into a
    /// freshly read config. Then it rebuilds the backup schedule. The config passed to
    /// funcGetDbaStrCon keeps its own DbaName when it has one; pDbaName fills it only when that
    /// name is empty.
    /// </summary>
    public async System.Threading.Tasks.Task<clsReturn> funcSwitchDatabaseAsync(
      string pDbaType,
      string pDbaName)
    {
      clsReturn varclsReturnFunc = new clsReturn();

      try
      {
        var varclsConfigSource = await new clsDataConfig().funcGetItemByKeyAsync();

        varclsConfigSource.DateModified = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
        await new clsDataConfig().funcUpdateAsync(varclsConfigSource);

        var varclsSecurity = new clsSecurity();

        if (string.IsNullOrEmpty(varclsConfigSource.DbaName))
        {
          varclsConfigSource.DbaName = pDbaName;
        }

        var varStrCon = clsDataGeral.funcGetDbaStrCon(pDbaType, varclsConfigSource);
        // The registry receives the encrypted text, not the plain connection string.
        var varDbaConStr = varclsSecurity.funcEncryptTextSymetric(varStrCon, false);

        clsFunction.funcSetRegisterValue("DbaConStr", varDbaConStr, true);
        clsFunction.funcSetRegisterValue("DbaConStr", varDbaConStr, false);

        clsFunction.funcSetRegisterValue("DbaType", pDbaType, true);
        clsFunction.funcSetRegisterValue("DbaType", pDbaType, false);

        clsFunction.funcSetRegisterValue("DbaName", pDbaName, true);
        clsFunction.funcSetRegisterValue("DbaName", pDbaName, false);

        var varclsFactory = new clsDbaFactory();
        varclsFactory.funcClearBuffer();

        var varclsDataBase = varclsFactory.funcGetClass();

        // Read again after the update above; connection fields come from the source copy, while
        // the type and name come from the parameters.
        var varclsConfigDestin = await new clsDataConfig().funcGetItemByKeyAsync();

        varclsConfigDestin.DbaType = pDbaType;
        varclsConfigDestin.DbaServer = varclsConfigSource.DbaServer;
        varclsConfigDestin.DbaService = varclsConfigSource.DbaService;
        varclsConfigDestin.DbaPort = varclsConfigSource.DbaPort;
        varclsConfigDestin.DbaUserId = varclsConfigSource.DbaUserId;
        varclsConfigDestin.DbaPassword = varclsConfigSource.DbaPassword;
        varclsConfigDestin.DbaName = pDbaName;
        varclsConfigDestin.DbaCreate = varclsConfigSource.DbaCreate;
        varclsConfigDestin.DbaConStr = varclsConfigSource.DbaConStr;
        varclsConfigDestin.DbaFileStore = varclsConfigSource.DbaFileStore;
        varclsConfigDestin.DbaFileFolder = varclsConfigSource.DbaFileFolder;
        varclsConfigDestin.DateModified = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
        await new clsDataConfig().funcUpdateAsync(varclsConfigDestin);

        var varclsTaskScheduler = new clsTaskScheduler();
        // Both backup tasks are always deleted first. They are added back only for a local
        // database, so switching to any other type leaves none scheduled.
        await varclsTaskScheduler.funcDeleteTaskToBackupLocalDbaAsync();
        await varclsTaskScheduler.funcDeleteTaskToBackupUserDataAsync();

        if (varclsDataBase.funcIsLocalDba())
        {
          await varclsTaskScheduler.funcAddTaskToBackupLocalDbaAsync();

          // The user-data backup also needs a non-empty BackupActive.
          if (!string.IsNullOrEmpty(varclsConfigDestin.BackupActive))
          {
            await varclsTaskScheduler.funcAddTaskToBackupUserDataAsync();
          }
        }

        varclsReturnFunc.ActionDone = true;
      }
      catch (Exception ex)
      {
        // Errors are recorded as type "E" with code "9999", the same form every catch in this
        // class uses.
        varclsReturnFunc.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
      }

      return varclsReturnFunc;
    }

    /// <summary>
    /// Copies data from the currently configured database into one of type pDbaType, running the
    /// steps in pTaskList order. An empty pDbaName falls back to the configured name. A failed open
    /// returns at once, before any row is reported. A failing step does not stop the loop; its
    /// messages are appended and the next step runs.
    /// </summary>
    public async System.Threading.Tasks.Task<clsReturn> funcExecuteMigrationAsync(string pDbaType, string pDbaName, List<string> pTaskList)
    {
      clsReturn varclsReturnFunc = new clsReturn();

      clsDbaFactory varclsFactory = new clsDbaFactory();
      clsObjWorker varclsObjWorker = new clsObjWorker();

      try
      {
        var varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync();

        if (string.IsNullOrEmpty(pDbaName))
        {
          pDbaName = varclsConfig.DbaName;
        }

        // The source comes from the factory's default lookup, so it is whatever database is active
        // now.
        var varDatabaseSouce = new clsDbaFactory().funcGetClass();
        varclsReturnFunc = await varDatabaseSouce.funcOpenAsync();
        if (varclsReturnFunc.HasError)
        {
          return varclsReturnFunc;
        }

        // For a local SQL Server target, the database is created before the destination connection
        // is opened.
        if (pDbaType.Equals("SQLSRVLOC"))
        {
          varclsReturnFunc = await funcCreateSqlSrvLocDbaAsync(pDbaType, pDbaName, pTaskList);
          if (varclsReturnFunc.HasError)
          {
            return varclsReturnFunc;
          }
        }

        var varStrCon = string.Empty;

        // The local SQL Server string is built from the database name; other types use the stored
        // config.
        if (pDbaType.Equals("SQLSRVLOC"))
        {
          varStrCon = clsDataGeral.funcGetDbaStrCon(pDbaType, pDbaName);
        }
        else
        {
          varStrCon = clsDataGeral.funcGetDbaStrCon(pDbaType, varclsConfig);
        }

        var varDatabaseDestin = varclsFactory.funcGetClass(pDbaType, varStrCon, pDbaName);

        // From here on the returned result is this open's result, and step errors are appended to
        // it.
        varclsReturnFunc = await varDatabaseDestin.funcOpenAsync();

        if (varclsReturnFunc.HasError)
        {
          return varclsReturnFunc;
        }

        int varListIndex = 0;
        foreach (string varTask in pTaskList)
        {
          // Still advances the index so later rows line up; the CREATEDBA row (index 0) was
          // already reported by funcCreateSqlSrvLocDbaAsync.
          if (varTask.Equals("CREATEDBA"))
          {
            varListIndex += 1;
            continue;
          }

          varclsObjWorker = new clsObjWorker()
          {
            ObjclsReturn = varclsReturnFunc,
            ObjListIndex = varListIndex,
            ObjImgIndex = 1,
            OjbMessage = "Processando tarefa ..."
          };

          _clsBackWorker.ReportProgress(0, varclsObjWorker);

          clsReturn varclsReturnCopy = new clsReturn();

          if (varTask.Equals("INITIALIZE"))
          {
            varclsReturnCopy = await varDatabaseDestin.funcInitializeAsync(true, false);
            if (varclsReturnCopy.HasError)
            {
              // Messages are merged only on error, so warnings appear on the row but not in the
              // returned result.
              varclsReturnFunc.AddRange(varclsReturnCopy.Messages);
            }
          }
          else if (varTask.Contains("TABLE"))
          {
            string varTableName = varTask.Replace("TABLE-", "");
            // Tags are "TABLE-" plus the name, so Replace leaves the bare table name, e.g.
            // "TABLE-Cliente" gives "Cliente".
            varclsReturnCopy = await funcCopyTableAsync(varListIndex, varTableName, varDatabaseSouce, varDatabaseDestin);
            if (varclsReturnCopy.HasError)
            {
              varclsReturnFunc.AddRange(varclsReturnCopy.Messages);
            }
          }
          else if (varTask.Contains("FOLDER"))
          {
            string varFolderName = varTask.Replace("FOLDER-", "");
            varclsReturnCopy = await funcCopyFolderAsync(varListIndex, varFolderName, varDatabaseDestin);
            if (varclsReturnCopy.HasError)
            {
              varclsReturnFunc.AddRange(varclsReturnCopy.Messages);
            }
          }

          varclsObjWorker = new clsObjWorker()
          {
            ObjclsReturn = varclsReturnFunc,
            ObjListIndex = varListIndex
          };

          // Warnings are checked before errors, so a step with both shows image 4. A step matching
          // no branch keeps an empty result and is shown as successful.
          if (varclsReturnCopy.HasWarning)
          {
            varclsObjWorker.OjbMessage = varclsReturnCopy.FirstWarningMessage();
            varclsObjWorker.ObjImgIndex = 4;
          }
          else if (varclsReturnCopy.HasError)
          {
            varclsObjWorker.OjbMessage = varclsReturnCopy.FirstErrorMessage();
            varclsObjWorker.ObjImgIndex = 3;
          }
          else
          {
            varclsObjWorker.OjbMessage = "Processado com sucesso.";
            varclsObjWorker.ObjImgIndex = 2;
          }

          _clsBackWorker.ReportProgress(0, varclsObjWorker);

          varListIndex += 1;
        }
      }
      catch (Exception ex)
      {
        varclsReturnFunc.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
      }

      return varclsReturnFunc;
    }

    private async System.Threading.Tasks.Task<clsReturn> funcDeleteSqlSrvLocDbaAsync(intDatabase pDbaDestin)
    {
      clsReturn varclsReturnFunc = new clsReturn();

      clsDbaFactory varclsFactory = new clsDbaFactory();

      try
      {
        string varDbaType = pDbaDestin.funcGetDbaType();
        string varDbaName = pDbaDestin.funcGetDbaName();

        if (!varDbaType.Equals("SQLSRVLOC"))
        {
          return varclsReturnFunc;
        }

        varclsReturnFunc = await pDbaDestin.funcCloseAsync();
        if (varclsReturnFunc.HasError)
        {
          return varclsReturnFunc;
        }

        var varDatabase = new clsDbaFactory().funcGetClass();

        var varStrCon = clsDataGeral.funcGetDbaStrCon(varDbaType, "");

        var varDatabaseDestin = varclsFactory.funcGetClass(varDbaType, varStrCon, varDbaName);

        varclsReturnFunc = await varDatabaseDestin.funcOpenAsync();
        if (varclsReturnFunc.HasError)
        {
          return varclsReturnFunc;
        }

        var varIsDbaExist = await varDatabaseDestin.funcIsDbaExistAsync();

        if (varIsDbaExist)
        {
          varclsReturnFunc = await varDatabaseDestin.funcDeleteDataBaseAsync();

          if (varclsReturnFunc.HasError)
          {
            return varclsReturnFunc;
          }
        }

        await varDatabaseDestin.funcCloseAsync();
      }
      catch (Exception ex)
      {
        varclsReturnFunc.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
      }

      return varclsReturnFunc;
    }

    /// <summary>
    /// Creates the local SQL Server database when it is missing. It opens a connection built with
    /// an empty name, checks existence and creates the database. Then it closes that connection and
    /// reopens with a name-specific string, so the returned result also shows whether the new
    /// database can be opened. Progress goes to row 0 only when pTaskList contains "CREATEDBA".
    /// </summary>
    private async System.Threading.Tasks.Task<clsReturn> funcCreateSqlSrvLocDbaAsync(string pDbaType, string pDbaName, List<string> pTaskList)
    {
      clsReturn varclsReturnFunc = new clsReturn();

      clsDbaFactory varclsFactory = new clsDbaFactory();

      // FirstOrDefault gives null when the step is absent, which the IsNullOrEmpty checks below
      // treat as "do not report".
      string varTaskToCreateDba = pTaskList.FirstOrDefault(r => r.Equals("CREATEDBA"));

      try
      {
        clsObjWorker varclsObjWorker = new clsObjWorker()
        {
          ObjclsReturn = varclsReturnFunc,
          ObjListIndex = 0,
          ObjImgIndex = 1,
          OjbMessage = "Processando tarefa ..."
        };

        if (!string.IsNullOrEmpty(varTaskToCreateDba))
        {
          _clsBackWorker.ReportProgress(0, varclsObjWorker);
        }

        var varDatabase = new clsDbaFactory().funcGetClass();

        // The database is created through this empty-name connection and opened afterwards through
        // one built with pDbaName.
        var varStrCon = clsDataGeral.funcGetDbaStrCon(pDbaType, "");

        var varDatabaseDestin = varclsFactory.funcGetClass(pDbaType, varStrCon, pDbaName);

        varclsReturnFunc = await varDatabaseDestin.funcOpenAsync();
        if (varclsReturnFunc.HasError)
        {
          return varclsReturnFunc;
        }

        var varIsDbaExist = await varDatabaseDestin.funcIsDbaExistAsync();

        // An existing database is left as is and reported as successful.
        if (varIsDbaExist)
        {
          return varclsReturnFunc;
        }

        varclsReturnFunc = await varDatabaseDestin.funcCreateDataBaseAsync();
        if (varclsReturnFunc.HasError)
        {
          return varclsReturnFunc;
        }

        varclsReturnFunc = await varDatabaseDestin.funcCloseAsync();
        if (varclsReturnFunc.HasError)
        {
          return varclsReturnFunc;
        }

        varStrCon = clsDataGeral.funcGetDbaStrCon(pDbaType, pDbaName);

        varDatabaseDestin = varclsFactory.funcGetClass(pDbaType, varStrCon, pDbaName);

        varclsReturnFunc = await varDatabaseDestin.funcOpenAsync();
        if (varclsReturnFunc.HasError)
        {
          return varclsReturnFunc;
        }
      }
      catch (Exception ex)
      {
        varclsReturnFunc.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
      }
      finally
      {
        // Runs on every exit, including the early returns and the catch, so a listed CREATEDBA row
        // always gets a final status.
        clsObjWorker varclsObjWorker = new clsObjWorker()
        {
          ObjclsReturn = varclsReturnFunc,
          ObjListIndex = 0,
        };

        if (varclsReturnFunc.HasWarning)
        {
          varclsObjWorker.OjbMessage = varclsReturnFunc.FirstWarningMessage();
          varclsObjWorker.ObjImgIndex = 4;
        }
        else if (varclsReturnFunc.HasError)
        {
          varclsObjWorker.OjbMessage = varclsReturnFunc.FirstErrorMessage();
          varclsObjWorker.ObjImgIndex = 3;
        }
        else
        {
          varclsObjWorker.OjbMessage = "Processado com sucesso.";
          varclsObjWorker.ObjImgIndex = 2;
        }

        if (!string.IsNullOrEmpty(varTaskToCreateDba))
        {
          _clsBackWorker.ReportProgress(0, varclsObjWorker);
        }
      }

      return varclsReturnFunc;
    }

    /// <summary>
    /// Fills an empty ListView with one row per step and returns true; it returns false and adds
    /// nothing when rows exist or the table list fails to load. Example: pTaskCreateDba true,
    /// tables Doc, DocList, Nota_OLD and Cliente, and one filial give six rows. These are
    /// CREATEDBA, INITIALIZE, TABLE-Doc, TABLE-Cliente, FOLDER-path and TABLE-TaskAction, at
    /// indexes 0 to 5.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> funcLoadTasksAsync(ListView pListView, bool pTaskCreateDba)
    {
      if (pListView.Items.Count > 0)
      {
        return false;
      }

      clsFileManager varFileManager = new clsFileManager();

      var varDataBase = new clsDbaFactory().funcGetClass();

      var varclsReturn = await varDataBase.funcGetTablesAsync();
      if (varclsReturn.HasError)
      {
        return false;
      }

      // A null object becomes an empty list, leaving only the INITIALIZE, folder and TaskAction
      // rows. The direct cast throws if the stored object is of another type.
      List<string> varTableList = (List<string>)varclsReturn.GetObject("Object");
      if (varTableList == null)
      {
        varTableList = new List<string>();
      }

      int varCounter = 0;

      if (pTaskCreateDba)
      {
        varCounter += 1;
        ListViewItem varstepCreateDba = new ListViewItem("STEP" + varCounter.ToString());
        varstepCreateDba.Text = "Criar banco de dados 20x mais rápido";
        varstepCreateDba.SubItems.Add("Não iniciado");
        varstepCreateDba.ImageIndex = 0;
        varstepCreateDba.Tag = "CREATEDBA";
        pListView.Items.Add(varstepCreateDba);
      }

      varCounter += 1;
      ListViewItem varstepInitialize = new ListViewItem("STEP" + varCounter.ToString());
      varstepInitialize.Text = "Criar tabelas e indices de dados";
      varstepInitialize.SubItems.Add("Não iniciado");
      varstepInitialize.ImageIndex = 0;
      varstepInitialize.Tag = "INITIALIZE";
      pListView.Items.Add(varstepInitialize);

      // Tables with _OLD in the name, plus DOCLIST and BATCHITEM, get no step; TaskAction gets its
      // step at the end.
      foreach (string varTableName in varTableList)
      {
        // Names are upper-cased before comparing, so each check ignores case.
        if (varTableName.ToUpper().Contains("_OLD"))
        {
          continue;
        }
        if (varTableName.ToUpper().Equals("DOCLIST"))
        {
          continue;
        }
        if (varTableName.ToUpper().Equals("BATCHITEM"))
        {
          continue;
        }
        if (varTableName.ToUpper().Equals("TASKACTION"))
        {
          continue;
        }

        varCounter += 1;
        ListViewItem varstepTable = new ListViewItem("STEP" + varCounter.ToString());
        varstepTable.Text = "Migrar tabela " + varTableName;
        varstepTable.SubItems.Add("Não iniciado");
        varstepTable.ImageIndex = 0;
        varstepTable.Tag = "TABLE-" + varTableName;
        pListView.Items.Add(varstepTable);
      }

      var varFilialList = await new clsDataFilial().funcGetListAsync(true);

      foreach (FilialView varFilial in varFilialList)
      {
        // The Tag keeps the full path, which funcCopyFolderAsync later opens as a directory.
        var varDatabasePath = varFileManager.funcGetFolderPath(varFilial.CNPJ, true);
        varDatabasePath = clsFunction.funcFixFilePath(varDatabasePath);
        var varDisplayName = varDatabasePath;

        // Shortens only the shown text, e.g. "C:\Users\x\SLFProfile\123" becomes
        // "...\SLFProfile\123". A path that starts with the marker (index 0) or lacks it (-1) is
        // shown whole.
        int varIndex = varDatabasePath.IndexOf("SLFProfile");
        if (varIndex > 0)
        {
          varDisplayName = "...\\" + varDatabasePath.Substring(varIndex);
        }

        varCounter += 1;
        ListViewItem varstepFolder = new ListViewItem("STEP" + varCounter.ToString());
        varstepFolder.Text = "Migrar Diretório " + varDisplayName;
        varstepFolder.SubItems.Add("Não iniciado");
        varstepFolder.ImageIndex = 0;
        varstepFolder.Tag = "FOLDER-" + varDatabasePath;
        pListView.Items.Add(varstepFolder);
      }

      // The TaskAction row is always added last with that fixed casing, whether or not the table
      // list contained it.
      varCounter += 1;
      ListViewItem varstepTableTaskAction = new ListViewItem("STEP" + varCounter.ToString());
      varstepTableTaskAction.Text = "Migrar tabela TaskAction";
      varstepTableTaskAction.SubItems.Add("Não iniciado");
      varstepTableTaskAction.ImageIndex = 0;
      varstepTableTaskAction.Tag = "TABLE-TaskAction";
      pListView.Items.Add(varstepTableTaskAction);

      // Resized once, after every row is in place.
      pListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);

      return true;
    }

    /// <summary>
    /// Copies one table now or schedules it. The page size is 10000, or 5000 when the destination
    /// lacks ignore-duplicates support. Tables with more rows than the page size are handed to the
    /// task scheduler; TaskAction is always copied now. Example: 7000 rows schedule a task at 5000
    /// but copy at once at 10000.
    /// </summary>
    private async System.Threading.Tasks.Task<clsReturn> funcCopyTableAsync(
    int pListIndex,
    string pTableName,
    intDatabase pDataSource,
      intDatabase pDataDestin)
    {
      clsReturn varclsReturnFunc = new clsReturn();

      try
      {
        long varPageSize = 10000;

        if (!pDataDestin.funcHasIgnoreDuplic())
        {
          varPageSize = 5000;
        }

        string varCommand = "Select COUNT(*) from " + pTableName.ToLower();
        // Convert.ToInt64 turns a null scalar into 0, so such a table is copied at once.
        long varTotalRows = Convert.ToInt64(await pDataSource.funcEscalarAsync(varCommand));

        string varTableNameUpper = pTableName.ToUpper();

        if (varTotalRows > varPageSize && !varTableNameUpper.Equals("TASKACTION"))
        {
          clsReturn varclsReturnTask = await new clsTaskScheduler().funcCreateTaskToMigrationAsync("TABLE", pTableName);

          varclsReturnFunc.AddRange(varclsReturnTask.Messages);
        }
        else
        {
          clsTableMigration varclsTableMigration = new clsTableMigration();

          // The handler is attached to this new instance only, forwarding its status messages to
          // the worker.
          varclsTableMigration.MigrationStatusProcess += new MigrationStatusProcessHandler(funcMigrationStatusProcess);

          clsReturn varclsReturnCopy = await varclsTableMigration.funcCopyTableAsync(pListIndex, pTableName, pDataSource, pDataDestin);

          varclsReturnFunc.AddRange(varclsReturnCopy.Messages);
        }
      }
      catch (Exception ex)
      {
        varclsReturnFunc.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
      }

      return varclsReturnFunc;
    }

    /// <summary>
    /// Copies one folder now, or schedules it when it holds more than 1000 files. GetFiles counts
    /// only files directly in the folder, not in subfolders. A missing folder throws and is
    /// returned as an "E"/"9999" message.
    /// </summary>
    private async System.Threading.Tasks.Task<clsReturn> funcCopyFolderAsync(int pListIndex, string pFolderName, intDatabase pDataDestin)
    {
      clsReturn varclsReturnFunc = new clsReturn();

      try
      {
        var varDirectory = new DirectoryInfo(pFolderName);

        var varTotalRows = varDirectory.GetFiles().Length;

        if (varTotalRows > 1000)
        {
          clsReturn varclsReturnTask = await new clsTaskScheduler().funcCreateTaskToMigrationAsync("FOLDER", pFolderName);

          varclsReturnFunc.AddRange(varclsReturnTask.Messages);
        }
        else
        {
          clsFolderMigration varclsFolderMigration = new clsFolderMigration();

          varclsFolderMigration.MigrationStatusProcess += new MigrationStatusProcessHandler(funcMigrationStatusProcess);

          clsReturn varclsReturnCopy = await varclsFolderMigration.funcCopyFolderAsync(pListIndex, pFolderName, pDataDestin);

          varclsReturnFunc.AddRange(varclsReturnCopy.Messages);
        }
      }
      catch (Exception ex)
      {
        varclsReturnFunc.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
      }

      return varclsReturnFunc;
    }

    private string funcGetExceptionMessage(Exception _prtException)
    {
      string varstrResult = string.Empty;

      if (_prtException == null)
      {
        return varstrResult;
      }

      varstrResult = _prtException.Message;

      varstrResult = varstrResult + " - " + funcGetExceptionMessage(_prtException.InnerException);

      return varstrResult;
    }

    private void funcShowItemStatus(int pListIndex, long pPageSize, long pTotalRows, long pStartPoint)
    {
      string varStartPoint = string.Empty;

      if (pTotalRows >= pPageSize)
      {
        long varEndPoint = pStartPoint + pPageSize;

        if (varEndPoint > pTotalRows)
        {
          varEndPoint = pTotalRows;
        }

        varStartPoint = (pStartPoint + 1).ToString() + " até " + varEndPoint.ToString();

        varStartPoint += " ] em " + pTotalRows.ToString() + " registros";
        varStartPoint += " ...";
      }
      else
      {
        varStartPoint = (pStartPoint + 1).ToString() + " até " + pTotalRows.ToString();

        varStartPoint += " ] ...";
      }

      var varclsObjWorker = new clsObjWorker()
      {
        OjbMessage = "Processando de [ " + varStartPoint,
        ObjListIndex = pListIndex
      };

      _clsBackWorker.ReportProgress(0, varclsObjWorker);
    }

    /// <summary>
    /// Forwards a migration status event to the worker, keeping its row index and message;
    /// exceptions from the report are swallowed so they never reach the migration that raised the
    /// event.
    /// </summary>
    private void funcMigrationStatusProcess(object sender, MigrationStatusProcessEventArgs e)
    {
      try
      {
        clsObjWorker varclsObjWorker = new clsObjWorker()
        {
          OjbMessage = e.Message,
          ObjListIndex = e.ObjIndex
        };

        _clsBackWorker.ReportProgress(0, varclsObjWorker);
      }
      catch (Exception)
      {
      }
    }
  }
}
