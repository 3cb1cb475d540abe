/*
 * Runs the update application's window flow. It builds the MainFrame, picks the first screen from
 * the model, and changes screens by handing the frame a screen name together with an array of
 * event handlers. Those handlers read and change update records through the SDK, fill the GUIModel
 * lists, and start a ProgressThread for searching or installing. Prompts share one set of fields:
 * a caller fills message, title, masthead and messagetype, runs ShowMessage on the UI thread
 * through mainframe.Invoke, and then reads messagechoice. The flags pausing, rebooting, closing,
 * exiting and expirednotsupported carry state between the handlers and the close check in
 * AskBeforeClosing.
 */
using System;
using System.Windows.Forms;
using Rendavan;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Coreq;
using Rendavan.Engine.Process;
using Rendavan.Sdk;
using Rendavan.Gui;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Util;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Telrevex.Helpcenter.Quest;
using Telrevex.ConnectionSettings;
using Telrevex.UNC_Authenticator;
using Rendavan.Environment;
using Rendavan.Egather.Exceptions;
using Rendavan.Util.Log;
using System.Management;
using System.Runtime.InteropServices;

//Controller of the GUI. Contains the methods associated to all the actions that
//occures in the system
namespace Rendavan.Gui
{
  /// <summary>
  /// Controller of the GUI, it handles all the actions on the GUI.
  /// </summary>
  public class GUIController
  {
    #region Imports
    /// <summary>
    /// Native export called by RestartSystem() with no arguments; its bool result is not read
    /// anywhere in this class.
    /// </summary>
    [System.Runtime.InteropServices.DllImport ("tools.dll", EntryPoint="RestartSystem")]
    static extern bool RestartSystem();
    #endregion

    #region Class Variables
    /// <summary>
    /// Process-wide logger singleton; every step below writes its progress and failures here.
    /// </summary>
    private Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;
    private Sdk.SuSdk sdk;
    private MainFrame mainframe;
    private GUIModel model;
    private EnvironmentManager environment;
    private ProgressThread progressthread;
    /// <summary>
    /// Each array is passed unchanged to mainframe.SetScreen together with its screen, so the order
    /// of handlers set in the constructor is exactly what that screen receives.
    /// </summary>
    private System.EventHandler[] navigationevents,searchevents,searchprogressevents,picklistevents,updateevents,reviewevents,installevents,up2dateevents,resultsevents,settingsevents,hiddenevents;
    /// <summary>
    /// expirednotsupported is raised by SetPickList and cleared by
    /// DeleteExpiredAndNotSupportedUpdates. isprogressscreen mirrors the last SetScreen call.
    /// rebooting, closing, pausing and exiting decide how AskBeforeClosing, CancelInstall and
    /// ShowErrorMessage behave.
    /// </summary>
    private bool expirednotsupported=false,isprogressscreen=false,rebooting=false,closing=false,pausing=false,exiting=false;
    /// <summary>
    /// These fields and messagetype are the arguments for ShowMessage, which reads them on the UI
    /// thread. A caller must fill all four before invoking it, because values left from an earlier
    /// prompt would otherwise be reused.
    /// </summary>
    private String message,title,masthead;
    private Rendavan.Gui.FlowScreens.Messages.MessageType messagetype;
    private Rendavan.Gui.FlowScreens.Messages.MessageChoice messagechoice;
    private Rendavan.Gui.FlowScreens.UserInformation.Choice userchoice;
    private bool showonpicklist;
    private Rendavan.Gui.FlowScreens.LicenseNotice.Choice licensenoticechoice;
    private Rendavan.Gui.FlowScreens.TextDialog.Choice licenseaccepted;
    private String filepath;
    private String dialogtitle;
    private bool showbuttons;
    /// <summary>
    /// The THINK default is replaced in the constructor by Tools.SystemVendor. ShowUserInformation
    /// uses this value to decide whether a prompted MTM gets cut to seven characters.
    /// </summary>
    private Tools.Vendor systemVendor = Tools.Vendor.THINK;
    #endregion

    #region Build
    /// <summary>
    /// Default Constructor.
    /// </summary>
    /// <param name="m">The GUIModel</param>
    public GUIController(SuSdk s,GUIModel mo)
    {
      logger.Fine("Creating GUIController...");
      environment = EnvironmentManager.Instance;
      sdk=s;
      model=mo;
      // The vendor is read once at construction, so later changes to Tools.SystemVendor do not
      // affect MTM trimming.
      systemVendor = Tools.SystemVendor;

//      Navigation Panel Events
      this.navigationevents = new System.EventHandler[] {new System.EventHandler(BackToMain),new System.EventHandler(SearchUpdates),new System.EventHandler(ShowDeferred),new System.EventHandler(ShowScheduler),new System.EventHandler(ShowHistory),new System.EventHandler(ShowHidden)};
//      Search Panel Events
      this.searchevents = new System.EventHandler[] {new System.EventHandler(SearchUpdates)};
//      Search Progress Panel Events
      this.searchprogressevents = new System.EventHandler[] {new System.EventHandler(CancelSearch)};
//      Pick List Panel Events
      this.picklistevents = new System.EventHandler[] {new System.EventHandler(ReviewUpdates),new System.EventHandler(CancelPickList),new System.EventHandler(EmptyPickList)};
//      Update Panel Events
      this.updateevents = new System.EventHandler[] {new System.EventHandler(ShowDetails),new System.EventHandler(ShowLicense),new System.EventHandler(HideUpdate),new System.EventHandler(RestoreUpdate),new System.EventHandler(ShowUrl)};
//      Review Updates Panel Events
      this.reviewevents = new System.EventHandler[] {new System.EventHandler(SetPickList),new System.EventHandler(InstallUpdates),new System.EventHandler(CancelPickList)};
//      Installation Progress Panel Events
      this.installevents = new System.EventHandler[] {new System.EventHandler(CancelInstall),new System.EventHandler(PauseInstall)};
//      Up To Date Panel Events
      this.up2dateevents = new System.EventHandler[] {new System.EventHandler(BackToMain)};
//      Results Panel Events
      this.resultsevents = new System.EventHandler[] {new System.EventHandler(BackToMain)};
//      Schedule Updates Panel Events
      this.settingsevents = new System.EventHandler[] {new System.EventHandler(SaveSettings),new System.EventHandler(CancelSettings)};
//      Hidden Updates Panel Events
      this.hiddenevents = new System.EventHandler[] {new System.EventHandler(ShowHidden)};
    }
    #endregion

    #region Events

    //Response to events that will stablish what action to take throw the MainFrame MethodInvokers

    //MainFrame Methods
    private void SetScreen(string screen,System.EventHandler[] events)
    {
      // Failures are only logged, so a screen that fails to load leaves the previous control in
      // place and the caller is not told.
      try
      {
        // Only the search and install progress screens count as progress screens. AskBeforeClosing
        // relies on this flag to decide whether the ProgressThread has to be stopped before
        // exiting.
        if(screen.Equals(ScreenNames.SEARCH_PROGRESS)||screen.Equals(ScreenNames.INSTALL_PROGRESS)) isprogressscreen=true;
        else isprogressscreen=false;
        // CurrentScreen is updated before the frame switches, so if mainframe.SetScreen throws,
        // the model already names the new screen. Later prompts take their masthead from it.
        model.CurrentScreen=screen;
        mainframe.SetScreen(screen,events);
      }
      catch (Exception e)
      {
        logger.Severe("Could not set the ActionScreen "+screen+" due to:"+e);
      }
    }
    private void ShowMessage()
    {
      lock(model.Messages)
      {
        // The fifth argument is false here. AskBeforeClosing calls model.Messages.ShowMessage
        // itself with true in that position, and it is the only caller in this class that handles
        // a DONOTSHOW answer.
        this.messagechoice = model.Messages.ShowMessage(this.message,this.title,this.masthead,this.messagetype,false,mainframe);
      }
    }
    private void ShowPackageLicense()
    {
      // The dialog's answer goes into licenseaccepted, which AskForLicenseAgreement reads once the
      // Invoke returns.
      this.licenseaccepted = FlowScreens.TextDialog.ShowTextDialog(this.filepath,this.dialogtitle,this.showbuttons,mainframe);
    }
    private void ShowUserInformation()
    {
      // PromptMTM is copied to the screen before it is shown, so the screen knows whether to ask
      // for an MTM that is then read back below.
      FlowScreens.UserInformation.PromptMTM=model.PromptMTM;
      userchoice=FlowScreens.UserInformation.ShowUserInformation(model.SystemProperties,ResourceManager.GetString(ScreenNames.USER_INFORMATION),mainframe);
      if(model.PromptMTM)
      {
        string mtm = FlowScreens.UserInformation.MTMPrompted;
        // Seven characters is taken as the full MTM length: a value of exactly 7, or any value
        // when the vendor is unknown, is kept; a longer one on THINK or EVRITRA is cut to its
        // first 7 characters ("ABCDEFGHI" becomes "ABCDEFG"); anything else, including shorter
        // input, is stored unchanged.
        if (mtm.Length == 7 || systemVendor == Tools.Vendor.INVALID)
          environment.MTM = mtm;
        else if(mtm.Length > 7 && (systemVendor==Tools.Vendor.THINK || systemVendor==Tools.Vendor.EVRITRA))
          environment.MTM = mtm.Substring(0, 7);
        else
          environment.MTM = mtm;
      }
    }
    private void ShowLicenseNotice()
    {
      this.licensenoticechoice=FlowScreens.LicenseNotice.ShowLicenseNotice(this.showonpicklist,mainframe);
    }

    //Confirm Cancel Operations
    private bool CancelSearching()
    {
      // The question is asked only when no other message is on screen. Otherwise the method
      // returns false and the search keeps going.
      bool close = false;
      if(!model.Messages.Visible)
      {
        message      = ResourceManager.GetString("STOP_SEARCH_UPDATES_MESSAGE");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.QUESTION;
        mainframe.Invoke(new MethodInvoker(ShowMessage));
        if(messagechoice.Equals(Messages.MessageChoice.ACCEPT))  close = true;
      }
      return close;
    }
    private bool CancelOperation()
    {
      bool close = false;
      // Same pattern as the other confirmations: fill the shared fields, show the question
      // synchronously on the UI thread, and treat only ACCEPT as yes. Any other answer returns
      // false.
      message      = ResourceManager.GetString("CANCEL_OPERATION_MESSAGE");
      title        = ResourceManager.ProductName;
      masthead     = ResourceManager.GetString(model.CurrentScreen);
      messagetype  = Messages.MessageType.QUESTION;
      mainframe.Invoke(new MethodInvoker(ShowMessage));
      if(messagechoice.Equals(Messages.MessageChoice.ACCEPT))  close = true;
      return close;
    }
    private bool CancelInstallation()
    {
      bool close = false;
      message      = ResourceManager.GetString("CANCEL_INSTALLATION_MESSAGE");
      title        = ResourceManager.ProductName;
      masthead     = ResourceManager.GetString(model.CurrentScreen);
      messagetype  = Messages.MessageType.QUESTION;
      mainframe.Invoke(new MethodInvoker(ShowMessage));
      if(messagechoice.Equals(Messages.MessageChoice.ACCEPT))  close = true;
      return close;
    }
    private bool CancelPausedInstallation()
    {
      bool close = false;
      message      = ResourceManager.GetString("CANCEL_PAUSED_INSTALLATION_MESSAGE");
      title        = ResourceManager.ProductName;
      masthead     = ResourceManager.GetString(model.CurrentScreen);
      messagetype  = Messages.MessageType.QUESTION;
      mainframe.Invoke(new MethodInvoker(ShowMessage));
      if(messagechoice.Equals(Messages.MessageChoice.ACCEPT))  close = true;
      return close;
    }

    //Reboot Message
    private bool RebootSystemMessage(String message)
    {
      // The parameter is a resource key. It hides the field of the same name, so this.message is
      // needed to store the looked-up text for ShowMessage.
      bool close = false;
      this.message = ResourceManager.GetString(message);
      title        = ResourceManager.ProductName;
      masthead     = ResourceManager.GetString(model.CurrentScreen);
      messagetype  = Messages.MessageType.QUESTION;
      mainframe.Invoke(new MethodInvoker(this.ShowMessage));
      if(messagechoice.Equals(Messages.MessageChoice.ACCEPT))  close = true;
      return close;
    }
    private void RebootSystem()
    {
      // The SDK is shut down before the system restart is requested, and the application exits
      // after it without the close prompt.
      rebooting = true;
      sdk.ShutDownApplication();
      RestartSystem();
      Application.Exit();
    }

    /// <summary>
    /// Invokes the first panel of the GUI.
    /// </summary>
    public void StartGUI(bool launchGUI)
    {
        // mainframe is created only here, so every method that invokes on it or changes screens
        // depends on StartGUI having run.
        logger.Info("Starting GUI...");
        mainframe = new MainFrame();
        logger.Info("MainFrame created successfully");
        mainframe.SetController(this);
        ResourceManager.MainFrame = mainframe;
        // The starting screen comes from model.CurrentScreen. For any name other than these five,
        // no screen is set before the frame is shown.
        if(model.CurrentScreen.Equals(ScreenNames.WELCOME))
        {
            logger.Info("GUI -- Welcome screen");
            this.BackToMain(this,EventArgs.Empty);
        }
        else if(model.CurrentScreen.Equals(ScreenNames.PICK_LIST))
        {
            logger.Info("GUI -- Pick List screen");
            this.SetPickList();
        }
        else if(model.CurrentScreen.Equals(ScreenNames.DEFERRED))
        {
            logger.Info("GUI -- Deferred screen");
            this.ShowDeferred(this,EventArgs.Empty);
        }
        else if(model.CurrentScreen.Equals(ScreenNames.RESULTS))
        {
            logger.Info("GUI -- Results screen");
            this.ShowResults();
        }
        else if(model.CurrentScreen.Equals(ScreenNames.INSTALL_PROGRESS))
        {
            logger.Info("GUI -- Install Progress screen");
            this.ShowInstallProgress(this,EventArgs.Empty);
        }
        // Pending window messages are processed so the first screen can render before the splash
        // windows are closed.
        Application.DoEvents();
        Tools.KillSplash();
        Splasher.Close();
        // When launchGUI is true, Application.Run blocks until the frame closes. Otherwise the
        // frame is shown modelessly and the call returns at once.
        if(launchGUI)
            Application.Run(mainframe);
        else mainframe.Show();
    }

    /// <summary>
    /// Method that will be called on Exit. If user chooses to exit and the current screen is PROGRESS_SCREEN, a ProgressThread.Stop() is performed.
    /// </summary>
    /// <returns>A boolean value, true if it's ok to close the application and exit, else false.</returns>
    public bool AskBeforeClosing()
    {
      logger.Info("Close System Update?");
      // If closing is already set, because an earlier Stop("EXIT") could not cancel, this stays
      // false and every later close request is refused without a prompt.
      bool close = false;
//    Handling if the exit has been set by a previous method
      if(!closing)
      {
//      Handling Expired and NotSupported updates
        if(expirednotsupported)
          DeleteExpiredAndNotSupportedUpdates();
//      Handling if ShowMessageOnExit is checked
        if(!this.rebooting && Tools.ParseTrueFalse(environment.AskBeforeClosing))
        {
          // The prompt appears only when no reboot is pending and the AskBeforeClosing setting
          // parses as true. If the user picks DONOTSHOW, "NO" is saved so later exits skip the
          // question. Any answer other than ACCEPT or DONOTSHOW keeps the application open.
          Messages.MessageChoice mChoice = model.Messages.ShowMessage(ResourceManager.GetString("CLOSE_APPLICATION_MESSAGE"),ResourceManager.ProductName,ResourceManager.GetString(model.CurrentScreen),Messages.MessageType.QUESTION,true,mainframe);
          if(mChoice.Equals(Messages.MessageChoice.ACCEPT))
              close = true;
          else if(mChoice.Equals(Messages.MessageChoice.DONOTSHOW))
          {
              close = true;
              environment.AskBeforeClosing = "NO";
          }
        }
        //      Handling if a downloading or installing process is being performed, calls the ProgressThread.Stop()
        else
            close = true;
        // Closing during a search or install also needs the ProgressThread to stop, which means
        // this.progressthread must have been created already.
        if(close&&isprogressscreen)
        {
            if(this.pausing)
            {
              bool resume = false;
              //we should un-pause before stoping everything
              this.pausing=false;
              // During a pause the user gets a second question. Unless they accept it, the thread
              // is resumed before Stop is called.
              resume= CancelPausedInstallation();
              if(!resume)
                this.progressthread.Pause(false);
            }
            // Only CancelSuccessful allows the exit. exiting then silences ShowErrorMessage for
            // errors raised by the stopped thread, while any other status sets closing and refuses
            // the close.
            if(this.progressthread.Stop("EXIT").Equals(ProgressThread.ThreadStatus.CancelSuccessful))
            {
                this.exiting=true;
                close = true;
            }
            else
            {
                logger.Info("Critical process running... Application will close when the process finishes.");
                this.closing = true;
                close=false;
            }
        }
      }
      logger.Info("Application will close now? "+close);
      return close;
    }

    /// <summary>
    /// Method that ask the user for License Agreement approval on Installing a package.
    /// </summary>
    public bool AskForLicenseAgreement(Update u)
    {
      logger.Info("Asking for user approval on a License agreement: "+u.Title);
      bool accepted=false;
      // filepath, dialogtitle and showbuttons are the inputs ShowPackageLicense reads on the UI
      // thread. They must be set before the Invoke.
      this.filepath = sdk.GetLicense(u);
      this.dialogtitle = u.Title;
      this.showbuttons = true;
      mainframe.Invoke(new MethodInvoker(ShowPackageLicense));
      // A decline leads to a second question, and ACCEPT there still counts as acceptance. A
      // dialog answer that is neither DECLINE nor ACCEPT returns false with no second question.
      if(licenseaccepted.Equals(FlowScreens.TextDialog.Choice.DECLINE))
      {
        message      = ResourceManager.GetString("PACKAGE_LICENSE_MESSAGE");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.QUESTION;
        logger.Info("A second-chance for accepting a package license is displayed for: "+u.Title);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
        if(messagechoice.Equals(Messages.MessageChoice.ACCEPT))  accepted = true;
      }
      else if(licenseaccepted.Equals(FlowScreens.TextDialog.Choice.ACCEPT))  accepted = true;
      logger.Info("User accepted "+u.Title+"? "+accepted);
      return accepted;
    }

    /// <summary>
    /// Method that will be called when the User Information Gathering is being performed.
    /// </summary>
    /// <returns>True, if it's ok to perform the Gathering, else, false.</returns>
    public bool DisplayUserInformation()
    {
      logger.Info("Displaying User Information screen.");
      model.Messages.HideMessage();
      bool sendinformation=false;
      mainframe.Invoke(new MethodInvoker(this.ShowUserInformation));
      // SEND clears only the session flag, while NEVERSHOW clears the persistent
      // DisplayUserInformation flag, and both allow sending. DONOTSEND, or any other choice,
      // returns false.
      switch (this.userchoice)
      {
        case FlowScreens.UserInformation.Choice.SEND:logger.Info("User decided to send the information.");
                                                     sendinformation=true;
                                                     model.SessionDisplayUserInformation=false;
                                                     break;
        case FlowScreens.UserInformation.Choice.NEVERSHOW:logger.Info("User decided to never see again the User Information screen.");
                                                          sendinformation=true;
                                                          model.DisplayUserInformation=false;
                                                          break;
        case FlowScreens.UserInformation.Choice.DONOTSEND:logger.Info("User refused to send the information.");
                                                          sendinformation=false;
                                                          break;
      }
      return sendinformation;
    }

    public bool DisplayLicenseNotice(bool picklist)
    {
      logger.Info("Displaying License Notice.");
      model.Messages.HideMessage();
      bool ok=false;
      // Once the session flag is cleared, the notice is skipped and the result is true without
      // asking.
      if(model.SessionDisplayLicenseOnPickList)
      {
        this.showonpicklist=picklist;
        mainframe.Invoke(new MethodInvoker(this.ShowLicenseNotice));
        if(licensenoticechoice.Equals(FlowScreens.LicenseNotice.Choice.ACCEPT))
        {
          ok=true;
          model.SessionDisplayLicenseOnPickList=false;
        }
        else if(licensenoticechoice.Equals(FlowScreens.LicenseNotice.Choice.DONOTSHOW))
        {
          ok=true;
          model.DisplayLicenseOnPickList=false;
        }
      }
      else ok=true;
      return ok;
    }

    /// <summary>
    /// Method that handles the display of an appropiate message according to the exception received from the Processes
    /// </summary>
    /// <param name="e">Any Exception</param>
    public void ShowErrorMessage(Exception e)
    {
        // exiting is set only after a successful Stop("EXIT") in AskBeforeClosing, so errors from
        // a thread cut short by the exit produce no dialog.
        if (exiting)
        {
            // avoid showing a message on the GUI since the application is closing.
            // error maybe due to the instant exit of the application.
            return;
        }
      model.Messages.HideMessage();
      // Branches are tested in order and the first `is` match wins, so an exception type derived
      // from one checked earlier gets that earlier branch's message.
      if(e is RestartNeededException)
      {
        message      = ResourceManager.GetString("MSG_UTS");
        title        = ResourceManager.GetString("TXT_UTS_TITLE");
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.INFORMATION;
        logger.Info("UTS will be applied.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
        // The information message is shown synchronously first. Then the SDK is shut down and a
        // restart is requested before this process exits.
        sdk.ShutDownApplication();
        SuSdk.RestartApplication();
        Application.Exit();
      }
      else if(e is EgatherException)
      {
        message      = ResourceManager.GetString("HELLO_ERR_PROCESS");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Error while gathering user information.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is MappingInterfaceException)
      {
          message      = ResourceManager.GetString("HELLO_ERR_PROCESS");
          title        = ResourceManager.ProductName;
          masthead     = ResourceManager.GetString(model.CurrentScreen);
          messagetype  = Messages.MessageType.ERROR;
          logger.Info("Error while gathering user information.",e);
          mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is HelloProcessException)
      {
        message      = ResourceManager.GetString("HELLO_ERR_PROCESS");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Error while gathering user information.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is CertificateValidationException)
      {
        message      = ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Error establishing a trusted connection.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is DownloadException)
      {
        message      = ResourceManager.GetString("MSG_ERR_DOWNLOADING");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Error while downloading packages.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is ConnectException)
      {
        message      = ResourceManager.GetString("MSG_ERR_CONNECT_HTTPS");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Unable to connect.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is NotEnoughDiskSpace)
      {
        message      = ResourceManager.GetString("MSG_ERR_NOT_ENGH_SPACE");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Not enough disk space.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is ProxyAuthenticationCanceledException)
      {
        //Do nothing...
        return;
      }
      else if(e is ProxyAuthenticationException)
      {
        message      = ResourceManager.GetString("MSG_ERR_CONNECT_PROXY_PASSWORD");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Incorrect authentication information provided.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is ProxyConnectionException)
      {
        message      = ResourceManager.GetString("MSG_ERR_CONNECT_PROXY");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Unable to connect to Proxy server.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is SocksConnectionException)
      {
        message      = ResourceManager.GetString("MSG_ERR_CONNECT_SOCKS");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Unable to connect to Socks server.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is AutoScriptEvaluationException)
      {
        message      = ResourceManager.GetString("MSG_ERR_CONNECT_AUTOPROXY");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Error evaluating autoconfiguration script.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is ConnectionFailureException)
      {
        message      = ResourceManager.GetString("MSG_ERR_CONNECT_FAILURE");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Unable to connect to the local repository.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is LocalRepositoryDatabaseException)
      {
        message      = ResourceManager.GetString("CORRUPTED_DATABASE_MESSAGE");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("The Local Repository database was deleted, or is corrupted.",e);
        // This branch calls ShowMessage directly instead of through mainframe.Invoke, so the
        // message opens on whichever thread called ShowErrorMessage.
        ShowMessage();
      }
      else if (e is HelpCenterServiceDisableException)
      {
        message      = ResourceManager.GetString("QUEST_DISABLED_MESSAGE");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Contact Quest is disabled.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is NoResultsFoundException)
      {
        // A lack of Quest results is logged only, and no message is shown.
        logger.Info("No results found on Quest for the current system.", e);
      }
      else if (e is HelpCenterInvalidServerException)
      {
        message      = ResourceManager.GetString("QUEST_NO_HTTPS_MESSAGE");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Error trying to connect to an invalid Server.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if (e is PackageContentServerProtocolException)
      {
        message      = ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Error contacting the Content Server.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is ReturnCodeException)
      {
        ReturnCodeException rce = (ReturnCodeException)e;
        // The numeric return code is turned into a string and passed as the only placeholder value
        // of the resource text.
        message      = ResourceManager.GetString("QUEST_ERROR_RECEIVED_MESSAGE",new string[]{rce.Code+""});
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Error contacting Quest. Return code "+rce+" was received.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is ServiceUnavailableException)
      {
        ServiceUnavailableException sue = (ServiceUnavailableException)e;
        // Time is treated as seconds and split into hours and leftover minutes with integer
        // division. For example, Time 5430 gives min 90, which is shown as "1" hour and "30"
        // minutes.
        int min = sue.Time/60;
        message      = ResourceManager.GetString("QUEST_TEMP_UNAVAILABLE_MESSAGE",new string[]{(min/60)+"",(min%60)+""});
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Quest is temporarily unavailable, will try again in "+min+" minutes.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is UnknownException)
      {
        message      = ResourceManager.GetString("QUEST_UNAVAILABLE_MESSAGE");
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Info("Unknown error was encountered.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
      else if(e is UserCancelException)
      {
        // no need to log this since this is user selection
        return;
      }
      else
      {
        // Unexpected types get fixed English text instead of a resource string, and are logged at
        // Severe level, not Info.
        message      = "Exception Not Expected was encountered!";
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        logger.Severe("This exception was NOT expected. This is supposed to never be logged.",e);
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
    }

    //Shutting down the application -- Called only if an unexpected error occured
    public void ShutdownApplication()
    {
        // The SDK is shut down before Application.Exit, following the same order as the restart
        // and reboot paths.
        logger.Info("Shutting down the application");
        sdk.ShutDownApplication();
        Application.Exit();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the ProgressThread that performs the progress report task.
    /// </summary>
    [System.ComponentModel.Description("Gets the ProgressThread that performs the progress report task.")]
    public ProgressThread ProgressThread
    {
    get {return this.progressthread;}
    }

    /// <summary>
    /// Gets the Sdk instance.
    /// </summary>
    [System.ComponentModel.Description("Gets the Sdk instance.")]
    public Rendavan.Sdk.SuSdk Sdk
    {
    // Returns the SDK reference given to the constructor. It is the same object the handlers use
    // for update status queries and changes.
    get {return sdk;}
    }

    /// <summary>
    /// Gets the GUIModel instance.
    /// </summary>
    [System.ComponentModel.Description("Gets the GUIModel instance.")]
    public GUIModel Model
    { get {return model;} }

    /// <summary>
    /// Gets the Navigation Panel's events
    /// </summary>
    [System.ComponentModel.Description("Gets the Navigation Panel's events")]
    public EventHandler[] NavigationEvents
    { get {return navigationevents;} }

    /// <summary>
    /// Gets the Updates to be displayed on the PickList screen. This array includes the Expired and Not Supported updates too.
    /// </summary>
    [System.ComponentModel.Description("Gets the Updates to be displayed on the PickList screen. This array includes the Expired and Not Supported updates too.")]
    public Update[] PickListUpdates
    { get {return Tools.JoinLists(model.PickListUpdates,Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.NOT_SUPPORTED),sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED)));} }

    /// <summary>
    /// Gets the events that each update can perform (show readme, license, hide...)
    /// </summary>
    [System.ComponentModel.Description("Gets the events that each update can perform (show readme, license, hide...)")]
    public EventHandler[] UpdateEvents
    { get {return updateevents;} }


    /// <summary>
    /// Gets the free disk space, in bytes.
    /// </summary>
    [System.ComponentModel.Description("Gets the free disk space, in bytes.")]
    private long FreeDiskSpace
    {
 	 get
     {
        //Get the space in the Installation partition.
	    ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + model.LogicalDisk + "\"");
						// Queries WMI's Win32_LogicalDisk instance whose DeviceID is
						// model.LogicalDisk, then parses its FreeSpace value, which is in bytes,
						// from its string form. Each read of the property runs a new query.
						disk.Get();
		return long.Parse(disk["FreeSpace"].ToString());
     }
    }
    #endregion

    #region Methods
    public bool OnFirstRunResume()
    {
        // check if previous installation was paused
        bool hasPauseUpdates=false;
        // Updates stored as paused, both normal and deferred, are looked up before
        // DeletePauseUpdates clears them. The arrays in memory are therefore the only record left
        // for resuming.
        Update[] pausedupdates= sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL);
        Update[] pausedupdatesdef= sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
        if(pausedupdates.Length!=0 || pausedupdatesdef.Length!=0)
        {
            //previous installation was paused
            sdk.DeletePauseUpdates();//remove from database both pauseinstall and paused after starting
            //ask if user wants to continue after showing the paused list
            if(!model.Messages.Visible)
            {
                // The resume question is asked only when no other message is visible. Otherwise
                // hasPauseUpdates stays false and the paused records, already deleted, are
                // dropped.
                message      = ResourceManager.GetString("LAST_SAVED_INSTALLATION_MESSAGE");
                title        = ResourceManager.ProductName;
                masthead     = ResourceManager.GetString(model.CurrentScreen);
                messagetype  = Messages.MessageType.QUESTION;
                mainframe.Invoke(new MethodInvoker(ShowMessage));
                if(messagechoice.Equals(Messages.MessageChoice.ACCEPT))  hasPauseUpdates = true;
            }
            if(hasPauseUpdates)
            {
                // To resume, a new INSTALL thread is created and the model is given the saved
                // install and defer lists. Then the frame is put into pause-and-resume mode before
                // the install progress screen appears.
                this.progressthread= new ProgressThread(this,Rendavan.Gui.Util.ProgressThread.ProgressType.INSTALL);
                //restore paused updates to be installed
                model.UpdatesToInstall=pausedupdates;
                model.UpdatesToDefer  =pausedupdatesdef;
                //regardless of what the current screen is, we will install on progress screen
                model.CurrentScreen = ScreenNames.INSTALL_PROGRESS;
                mainframe.SetPauseAndResumeMode();
                SetScreen(ScreenNames.INSTALL_PROGRESS,this.installevents);
            }
        }
        return hasPauseUpdates;
    }

    /// <summary>
    /// Method that checks if there are deferred or hidden updates, to notify the user if he's quitting without installing them.
    /// </summary>
    /// <param name="ups">The Update[] array</param>
    /// <returns>True if there are updates, else, false.</returns>
    public bool IsAllDeferOrHiddenUpdates(Update[] ups)
    {
        // Returns true at the first update that either is declined or deferred with IsSpecified
        // set, or is not hidden and neither declined nor deferred. An empty array, or one where
        // every update fails both tests, returns false.
        bool thereAreUpdates = false;

        foreach(Update u in ups)
        {
            // Example: a DEFERRED update with IsSpecified false fails this test. It also fails the
            // next one, because it is deferred, so the loop moves on.
            if((u.Status == UpdateStatus.DECLINED || u.Status == UpdateStatus.DEFERRED) && u.IsSpecified)
            {
                thereAreUpdates = true;
                break;
            }
            if (!u.Package.Hide && u.Status != UpdateStatus.DECLINED && u.Status != UpdateStatus.DEFERRED) 
            {
                thereAreUpdates = true;
                break;
            }
        }
        return thereAreUpdates;
    }
    #endregion

    #region Handlers

    //Start the search and download process
    private void SearchUpdates(Object sender,EventArgs args)
    {
        // When a paused install is resumed, OnFirstRunResume has already switched to the install
        // progress screen, so no search is started.
        if(OnFirstRunResume())
            return;
      logger.Info("Starting the Search process...");
      // The SEARCH thread is created before the progress screen is set. CancelSearch and
      // AskBeforeClosing expect progressthread to be present once that screen is up.
      progressthread = new ProgressThread(this,Rendavan.Gui.Util.ProgressThread.ProgressType.SEARCH);
      SetScreen(Rendavan.Gui.Util.ScreenNames.SEARCH_PROGRESS,searchprogressevents);
    }
    //Show the Deferred Updates Screen
    private void ShowDeferred(Object sender,EventArgs args)
    {
      logger.Info("Displaying the Deferred Updates screen...");
      // Update data is reloaded so the deferred list reflects the latest status.
      sdk.ReloadUpdateData();
      Update[] deferred = sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED);
      // Deferred updates first go through the coreq loader, and its result then goes through the
      // severity cascade. The pick list handlers are reused for this screen.
      model.DeferredUpdates = new LoadCoreqsProcessor().ProcessUpdates(deferred);
      new SeverityCascadeProcessor().ProcessUpdates(model.DeferredUpdates);
      SetScreen(ScreenNames.DEFERRED,picklistevents);
    }
    //Show the Scheduler Screen
    private void ShowScheduler(Object sender,EventArgs args)
    {
      logger.Info("Displaying the Schedule Updates screen...");
      SetScreen(ScreenNames.SCHEDULE_UPDATES,settingsevents);
    }
    //Show the Installation History Screen
    private void ShowHistory(Object sender,EventArgs args)
    {
      logger.Info("Displaying the Installation History screen...");
      // History lists successful installs followed by failed ones. The screen gets null instead of
      // a handler array.
      model.HistoryUpdates     = Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_SUCCESSFUL), sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_FAILED));
      SetScreen(ScreenNames.HISTORY,null);
    }
    //Show the Hidden Updates Screen
    private void ShowHidden(Object sender,EventArgs args)
    {
      logger.Info("Displaying the Hidden Updates screen...");
      sdk.ReloadUpdateData();
      model.HiddenUpdates = sdk.GetUpdatesByStatus(UpdateStatus.DECLINED);
      SetScreen(ScreenNames.HIDDEN,hiddenevents);
    }
    //Show the Installtion Progress Screen
    private void ShowInstallProgress(Object sender,EventArgs args)
    {
      logger.Info("Displaying the Install Progress screen...");
      this.progressthread = new ProgressThread(this,ProgressThread.ProgressType.INSTALL);
      // The INSTALL thread is paired with the updates stored as waiting for a reboot, which is how
      // StartGUI resumes an install when it opens on this screen.
      model.UpdatesToInstall = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
      model.CurrentScreen  = ScreenNames.INSTALL_PROGRESS;
      SetScreen(ScreenNames.INSTALL_PROGRESS,installevents);
    }
    //Cancel the Search process.
    private void CancelSearch(Object sender,EventArgs args)
    {
      logger.Info("Canceling the search process...");
      // Stop("CANCEL") runs only after the user confirms. If another message is already visible,
      // the request is ignored.
      if(CancelSearching())
        progressthread.Stop("CANCEL");
    }
    //Show the List of Updates Screen [Search Screen]
    public void SetPickList()
    {
      logger.Info("Setting Pick List screen...");
      model.Messages.HideMessage();
      SetScreen(ScreenNames.PICK_LIST,picklistevents);
      // The flag is raised after the screen is shown. ReviewUpdates, CancelPickList, EmptyPickList
      // or AskBeforeClosing then show an information message once and delete those updates.
      if(sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED).Length>0 || sdk.GetUpdatesByStatus(UpdateStatus.NOT_SUPPORTED).Length>0)
        expirednotsupported=true;
    }
    //Show the Welcome Screen
    public void BackToMain()
    {
      this.logger.Info("Setting Welcome screen...");
      SetScreen(ScreenNames.WELCOME,searchevents);
      // The hidden count is reset here and on Results, because it counts hides since the last pick
      // list only. EmptyPickList reports it in its summary.
      model.HiddenUpdatesCount = 0;
    }
    //Show the Up To Date screen, there are no available updates.
    public void ShowUpToDate()
    {
      logger.Info("Setting Up2Date screen...");
      model.Messages.HideMessage();
      SetScreen(ScreenNames.UP_TO_DATE,up2dateevents);
    }
    //Show the Review screen.
    private void ReviewUpdates(Object sender,EventArgs args)
    {
      // Expired and not supported updates are removed before the disk check. The current control
      // must be a PickList, and its DiskSpaceNeeded is compared in bytes against FreeDiskSpace.
      logger.Info("Setting Review screen...");
      if(expirednotsupported)
        DeleteExpiredAndNotSupportedUpdates();
      //shows a quick fix for disk space handling
        if(((PickList)mainframe.CurrentControl).DiskSpaceNeeded>this.FreeDiskSpace)
        {
            logger.Info("Disk space alert!");
            message      = ResourceManager.GetString("DISK_SPACE_MESSAGE");
            title        = ResourceManager.ProductName;
            masthead     = ResourceManager.GetString(model.CurrentScreen);
            messagetype  = Messages.MessageType.WARNING;
            // If space is short, the warning is shown directly and the pick list stays in place,
            // so the user can deselect updates and try again.
            ShowMessage();
        }
        else
            SetScreen(ScreenNames.REVIEW_UPDATES,this.reviewevents);
    }
    //Go back from the Pick List screen.
    private void CancelPickList(Object sender,EventArgs args)
    {
      logger.Info("Canceling Pick List...");
      // The deletion happens before the confirmation, so those updates are removed even if the
      // user then decides to stay on the pick list.
      if(expirednotsupported)
        DeleteExpiredAndNotSupportedUpdates();
      if(CancelInstallation())
        this.BackToMain();
    }
    private void DeleteExpiredAndNotSupportedUpdates()
    {
      logger.Info("Deleting Expired and Not Supported updates...");
      message      = ResourceManager.GetString("INVALID_UPDATES_MESSAGE");
      title        = ResourceManager.ProductName;
      masthead     = ResourceManager.GetString(model.CurrentScreen);
      messagetype  = Messages.MessageType.INFORMATION;
      // The information message comes before the SDK deletion. Clearing the flag afterwards makes
      // sure the deletion runs only once per pick list.
      this.ShowMessage();
      sdk.DeleteExpiredAndNotSupportedUpdates();
      expirednotsupported=false;
    }
    //Show the readme for each update
    private void ShowDetails(Object sender,EventArgs args)
    {
      logger.Info("Displaying readme...");
      // The clicked label sits two levels below either an UpdatePanel on the pick list or a
      // ReviewUpdate on the review screen. Any other grandparent type makes the second cast throw.
      Control parent=((SULinkLabel)sender).Parent.Parent;
      Update u;
      if(parent is UpdatePanel)
        u = ((UpdatePanel)parent).Update;
      else
        //if from Review updates screen
        u = ((ReviewUpdate)parent).UpdateDetails.Update;
     // The readme opens without buttons (showbuttons false), so its answer is not read.
     FlowScreens.TextDialog.ShowTextDialog(sdk.GetReadme(u),u.Title,false,mainframe);
    }
    //Show the license for each update
    private void ShowLicense(Object sender,EventArgs args)
    {
      logger.Info("Displaying license...");
      // Same parent lookup as ShowDetails. Here the license text is shown read-only, unlike
      // AskForLicenseAgreement, which shows buttons and records the answer.
      Control parent=((SULinkLabel)sender).Parent.Parent;
      Update u;
      if(parent is UpdatePanel)
        u = ((UpdatePanel)parent).Update;
      else
        //if from Review updates screen
        u = ((ReviewUpdate)parent).UpdateDetails.Update;
      FlowScreens.TextDialog.ShowTextDialog(sdk.GetLicense(u),u.Title,false,mainframe);
    }
    //Hide an undesirable update
    private void HideUpdate(Object sender,EventArgs args)
    {
      // This handler assumes an UpdatePanel grandparent and declines that update through the SDK.
      logger.Info("Hiding update: "+((UpdatePanel)((SULinkLabel)sender).Parent.Parent).Update.Title);
      Sdk.DeclineUpdate(((UpdatePanel)((SULinkLabel)sender).Parent.Parent).Update);
      // This counter is reported in EmptyPickList's summary and reset by BackToMain and
      // ShowResults.
      model.HiddenUpdatesCount++;
    }
    //The Updates Pick List is empty
    private void EmptyPickList(Object sender,EventArgs args)
    {
      logger.Info("Pick List got empty...");
      if(expirednotsupported)
        DeleteExpiredAndNotSupportedUpdates();
      // The hidden count is captured as the fourth ResultsInfo argument before ShowResults resets
      // it to zero. Reversing these two lines would always report zero.
      model.InstallationSummary = new ResultsInfo(0,0,0,model.HiddenUpdatesCount,false);
      this.ShowResults();
    }
    //Show any of the URLs of the readme file.
    private void ShowUrl(Object sender,EventArgs e)
    {
      logger.Info("Displaying url...");
      // For this event, the sender is the URL string itself rather than a control.
      string url = (string)sender;
      try
      {
         URLUtility.RunURL(url);
      }
      catch(Exception ex)
      {
        message      = ResourceManager.GetString("MSG_ERR_OPEN_URL");
        logger.Info("Can open the url ", ex);
        title        = ResourceManager.ProductName;
        masthead     = ResourceManager.GetString(model.CurrentScreen);
        messagetype  = Messages.MessageType.ERROR;
        mainframe.Invoke(new MethodInvoker(ShowMessage));
      }
    }
    //Update the Pick List with Defer Updates.
    private void SetPickList(Object sender,EventArgs args)
    {
        SetPickList();
    }
    //Install the updates.
    private void InstallUpdates(Object sender,EventArgs args)
    {
      logger.Info("Installing updates...");
      // The current control must be the ReviewUpdates screen. Its install list, defer list and
      // full list are handed to LicenseHandling, which may prompt through AskForLicenseAgreement.
      ReviewUpdates updatesReview=(ReviewUpdates)mainframe.CurrentControl;
      LicenseHandling licensehandling;
      try
      {
        // If license processing throws, the error is mapped by ShowErrorMessage and the user goes
        // back to the welcome screen.
        licensehandling= new LicenseHandling(updatesReview.UpdatesToInstall,updatesReview.UpdatesToDefer, updatesReview.AllUpdates,this);
        licensehandling.ProcessUpdates();
      }
      catch (Exception e)
      {
        ShowErrorMessage(e);
        this.BackToMain();
        return;
      }
      // When nothing is left to install or defer, for example because every license was declined,
      // no thread starts and the review screen stays.
      if(licensehandling.InstallDetails.Length+licensehandling.DeferDetails.Length!=0)
      {
        logger.Info("**About to Install "+licensehandling.InstallDetails.Length+" updates.\n"+"**About to Defer "+licensehandling.DeferDetails.Length+" updates.");
        // The lists kept after license handling replace the model's lists, and these are what the
        // progress thread will work on.
        EnvironmentManager.PackageFromUser=true;
        model.UpdatesToInstall = licensehandling.InstallDetails;
        model.UpdatesToDefer   = licensehandling.DeferDetails;
        bool reboot=false,okToInstall=false;
        //Verify for updates that require reboot before installing.
        foreach(Update u in licensehandling.InstallDetails)
          if(u.Package.Reboot!=null && u.Package.Reboot.Type==RebootType.PRE)
            reboot=true;
        // One update with a PRE reboot type is enough to ask first. Declining leaves okToInstall
        // false, so nothing is installed.
        if(reboot)
        {
          logger.Info("Updates selected to install require a system reboot...");
          if(RebootSystemMessage("REBOOT_BEFORE_INSTALL_MESSAGE"))
          {
            okToInstall=true;
            // rebooting suppresses the close prompt until ShowRebootMessage runs after the
            // install, or until CancelInstall stops the install.
            rebooting=true;
          }
        }
        else okToInstall=true;
        if(okToInstall)
        {
          // NORMAL pick list mode gets an INSTALL thread. Any other mode, such as the deferred
          // list, gets INSTALLDEFERRED.
          if(updatesReview.Mode.Equals(PickList.PickListMode.NORMAL))
            progressthread = new ProgressThread(this,Rendavan.Gui.Util.ProgressThread.ProgressType.INSTALL);
          else
            progressthread = new ProgressThread(this,Rendavan.Gui.Util.ProgressThread.ProgressType.INSTALLDEFERRED);
          SetScreen(ScreenNames.INSTALL_PROGRESS,installevents);
        }
      }
    }

    //Cancel the installation of updates
    private void CancelInstall(Object sender,EventArgs args)
    {
      // A first confirmation is required. While paused, a second question about the paused install
      // follows, and any answer other than ACCEPT resumes the thread before Stop.
      if(CancelInstallation())
      {
        if(this.pausing)
        {
          bool resume=false;
          this.pausing=false;
          resume=CancelPausedInstallation();
          if(!resume)
            this.progressthread.Pause(false);
        }
        logger.Info("User canceled the installation...");
        // The reboot flag is cleared only when Stop reports CancelSuccessful. With any other
        // status, rebooting keeps its value and the close prompt is still suppressed.
        if(this.progressthread.Stop("CANCEL").Equals(ProgressThread.ThreadStatus.CancelSuccessful))
            this.rebooting=false;//user canceled installation after message should reboot
      }
    }
    private void PauseInstall(Object sender,EventArgs args)
    {
        // Clicks from anything other than an SUButton are ignored.
        SUButton button=sender as SUButton;
        if(button!=null)
        {
            // The button stays disabled during the Pause call so repeated clicks cannot overlap.
            // Its caption and the pausing flag change only when Pause returns true.
            button.Enabled=false;
            if(!this.pausing)
            {
                if(this.progressthread.Pause(true))
                {
                    button.Text=ResourceManager.GetString("CONTINUE_TEXT","0");
                    this.pausing=true;
                }
            }
            else
            {
                if(this.progressthread.Pause(false))
                {
                    button.Text=ResourceManager.GetString("PAUSE_TEXT","0");
                    this.pausing=false;
                }
            }
            button.Enabled=true;
        }
    }
    //Show the Updates Installation Results
    public void ShowResults()
    {
      logger.Info("Displaying install results...");
      model.Messages.HideMessage();
      SetScreen(ScreenNames.RESULTS,resultsevents);
      // The count is reset after the results screen is set, so it has already been copied into the
      // summary by EmptyPickList.
      model.HiddenUpdatesCount = 0;
    }
    //Show reboot message if necessary (after install)
    public void ShowRebootMessage()
    {
        rebooting = false;//progress completed install
        // The question appears only when the installation summary reports a reboot is needed. Only
        // ACCEPT triggers RebootSystem.
        if(model.InstallationSummary.RebootNeeded && RebootSystemMessage("REBOOT_AFTER_INSTALL_MESSAGE"))
            RebootSystem();
    }
    //Back to the welcome screen.
    private void BackToMain(Object sender,EventArgs args)
    {
        BackToMain();
    }

    //Save the Scheduler/Notify Settings
    private void SaveSettings(Object sender,EventArgs args)
    {
      logger.Info("Save button pressed...");
      bool ok=false;
      SchedulerInfo sInfo=((ScheduleUpdates)mainframe.CurrentControl).SchedulerInfo;
      // Only NotifyOptions 0 or 2 require the license notice, and only while its session flag is
      // set. Any other value saves without asking.
      if((sInfo.NotifyOptions==0) || (sInfo.NotifyOptions==2))
        if(model.SessionDisplayLicenseOnSettings)
        {
          this.showonpicklist=false;
          mainframe.Invoke(new MethodInvoker(this.ShowLicenseNotice));
          if(licensenoticechoice.Equals(FlowScreens.LicenseNotice.Choice.ACCEPT))
          {
            ok=true;
            model.SessionDisplayLicenseOnSettings=false;
          }
          else if(licensenoticechoice.Equals(FlowScreens.LicenseNotice.Choice.DONOTSHOW))
          {
            ok=true;
            model.DisplayLicenseOnSettings=false;
          }
        }
        else ok=true;
      else ok=true;
      // If the notice is answered with neither ACCEPT nor DONOTSHOW, ok stays false and the
      // settings screen remains without saving.
      if(ok)
      {
        logger.Info("Saving scheduler information...");
        model.SchedulerInfo = sInfo;
        BackToMain();
      }
    }
    //Cancel the Scheduler Settings
    private void CancelSettings(Object sender,EventArgs args)
    {
      logger.Info("Cancel button pressed...");
      // The cancel confirmation appears only when the schedule screen reports changes. Otherwise
      // the user goes straight back to the welcome screen.
      if(((ScheduleUpdates)mainframe.CurrentControl).ChangesMade)
      {
        if(this.CancelOperation())
          BackToMain();
      }
      else
        BackToMain();
    }
    //Restore an undesirable update
    private void RestoreUpdate(Object sender,EventArgs args)
    {
      // The button sits two levels below a ReviewUpdate. Its single update is wrapped in a
      // one-item array for the SDK restore call.
      logger.Info("Restoring hidden update: "+((ReviewUpdate)((SUButton)sender).Parent.Parent).UpdateDetails.Update.Title);
      Sdk.RestoreDeclinedUpdates(new Update[]{((ReviewUpdate)((SUButton)sender).Parent.Parent).UpdateDetails.Update});
    }
    #endregion
  }
}
