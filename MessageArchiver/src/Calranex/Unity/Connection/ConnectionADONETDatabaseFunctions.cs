/*
 * Wraps one Informix connection for a Windows Forms tool with typed lookups, positional '?'
 * queries, text-built stored-procedure calls, combo-box helpers and background fetches behind a
 * splash screen. Helpers report problems through DbFetchResult or fallback values, logging and
 * reconnecting instead of throwing. A procedure call follows a fixed order on one thread:
 * StartNewCommand takes the build monitor and opens the text, AddCommandParam appends
 * comma-terminated pairs, and ExecuteProc, GetProcString or ClearProcMonitor closes the text and
 * releases the monitor. A second monitor guards the shared IfxCommand, while
 * GetSingleValueFromQuery and FillDataSetBlocking build their own commands and take no lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IBM.Data.Informix;
using Calranex.Utility;

//*****************************************************//
//This is the Connection ADO Database Functions Object - handles all tasks related to 
//fetching and providing data for schema management
//*****************************************************//
namespace Calranex.Unity.Connection
{
    /// <summary>
    /// Owns the connection handed to its constructor, because Dispose disposes it along with the
    /// shared command and the splash screen. Per-call state lives in fields (the procedure text
    /// under construction and the background results), so a procedure build relies on its monitor
    /// and a background fetch on the modal splash dialog to keep one caller's state from being
    /// overwritten by another.
    /// </summary>
    public class ConnectionAdoNetDatabaseFunctions : IDisposable
    {
        #region VARIABLES
        #region private variables
        /// <summary>
        /// Upper bound for every Monitor.TryEnter in this class: 20000 ms, so a caller blocked
        /// behind another holder gives up after 20 seconds and reports a lock failure instead of
        /// waiting indefinitely.
        /// </summary>
        private const int LockWaitTimeMs = 20000;
        /// <summary>
        /// Diagnostic depth counters for the two monitors. Each is incremented after a successful
        /// TryEnter and decremented after an Exit, and is only written to the debug log; no branch
        /// reads it.
        /// </summary>
        private int _lockCountProc;
        private int _lockCountCommand;
        /// <summary>
        /// Single command object shared by SetLockMode, GetCount, ExecuteQuery, ExecuteNonQuery,
        /// FillDataReader and both stored-procedure callers. Each of them resets Parameters,
        /// CommandType, Connection and CommandText before use, because settings from the previous
        /// caller would otherwise carry over.
        /// </summary>
        private readonly IfxCommand _command = new IfxCommand();
        /// <summary>
        /// Guards _command for the query helpers. A Monitor can be re-entered by the thread that
        /// holds it, so GetPrimaryDtmfAccessId and GetAliasOfObject can hold it and still call
        /// FillDataTableBlocking, which enters it again.
        /// </summary>
        private volatile object _lockCommandObject = new object();
        /// <summary>
        /// Held from StartNewCommand until the built procedure is run or abandoned, so only one
        /// thread at a time appends to _commandString. A Monitor belongs to the thread that entered
        /// it, so the build and its ExecuteProc, GetProcString or ClearProcMonitor call must run on
        /// that same thread.
        /// </summary>
        private volatile object _lockProcBuildObject = new object();
        /// <summary>
        /// Sent as the pAuditAlias parameter of every procedure started with audit info; assigned
        /// once in the constructor.
        /// </summary>
        private readonly string _netAdoLogin = "";
        /// <summary>
        /// Procedure text under construction, for example "execute procedure p ( pAuditAlias='x',"
        /// where each appended parameter ends with a comma that the closing methods strip.
        /// AddCommandParam expects StartNewCommand to have set it first.
        /// </summary>
        private string _commandString;
        private readonly IfxConnection _iFxConnection;
        /// <summary>
        /// Results of the background fetches. The worker task writes them and the calling thread
        /// reads them after the splash dialog closes.
        /// </summary>
        private DataSet _backgroundDataSet = new DataSet();
        private DataTable _backgroundDataTable = new DataTable();
        private readonly FrmSplashScreen _splashScreen = new FrmSplashScreen();
        private readonly string _serverName;
        private string _greetingsAdministratorRoleObjectId;
        /// <summary>
        /// Most recent worker started by a background fetch method; only its Status is checked, to
        /// decide whether cancelling the token is attempted.
        /// </summary>
        private Task _backgroundTask;
        /// <summary>
        /// Outcome of the last background fetch, read once the splash dialog closes with whatever
        /// the worker has written by then.
        /// </summary>
        private DbFetchResult _backgroundReturnValue;
        #endregion
        #region public variables
        /// <summary>
        /// Format used for DateTime parameters in AddCommandParam: year first, 24-hour clock, no
        /// fractional seconds, paired with the 'datetime year to fraction' cast appended after the
        /// quoted value.
        /// </summary>
        public const string InformixDateFormatString = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Location bound by the local-only filters in FillComboBoxWithObjects,
        /// FindUserByAliasOrExtension, FindDistributionListByAliasNameOrExtension and
        /// FetchUserInfoByAliasOrExtension; when it is null those filters bind an empty string
        /// instead.
        /// </summary>
        public string PrimaryLocationObjectId { get; set; }

        public string GreetingsAdministratorRoleObjectId
        {
            get
            {
                // The lookup result is cached only when it is non-empty, so when no role row
                // exists every access runs the query again and logs a no-rows error.
                if (string.IsNullOrEmpty(_greetingsAdministratorRoleObjectId))
                {
                    _greetingsAdministratorRoleObjectId = GetSingleValueFromQuery("SELECT ObjectID FROM vw_role where rolename='Greeting Administrator'");
                }
                return _greetingsAdministratorRoleObjectId;
            }
        }

        /// <summary>
        /// Owner window for the splash dialog; it may be null, in which case ShowDialog is called
        /// without an owner.
        /// </summary>
        public Form InvokingForm { get; set; }
        /// <summary>
        /// Reports Closed when the constructor received no connection, so callers can test status
        /// without checking for null themselves.
        /// </summary>
        public ConnectionState GetIfxConnectionStatus() { return (_iFxConnection == null) ? ConnectionState.Closed : _iFxConnection.State; }
        #endregion
        #endregion variables
        //functions
        #region constructor - destructor
        public ConnectionAdoNetDatabaseFunctions(IfxConnection pIFxConnectionToUse, string pNetAdoLogin, Form pInvokingForm, string pServerName = "")
        {
            // Left null when no connection is supplied. The database methods check for null first
            // and CycleDatabaseConnection then returns false, so calls fail with logged errors and
            // fallback values rather than throwing.
            _iFxConnection = null;
            if (pIFxConnectionToUse == null)
            {
                Logger.Log("Error - Empty IfxConnection object passed into ConnectionAdoNetDatabaseFunctions create", true, true);
                return;
            }
            // Stored as given; when it is not open, the query methods try to open it through
            // CycleDatabaseConnection on their first use.
            _iFxConnection = pIFxConnectionToUse;
            InvokingForm = pInvokingForm;
            _netAdoLogin = pNetAdoLogin;
            _serverName = pServerName;
        }
        /// <summary>
        /// Disposes the connection supplied by the caller as well as the objects this class
        /// created, so that connection must not be used after this object is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _backgroundDataSet.Dispose();
                _iFxConnection.Dispose();
                _splashScreen.Dispose();
                _command.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region connection functions and utilities
        /// <summary>
        /// Sets the session to wait up to 300 seconds for a locked row instead of failing at once.
        /// It runs on the shared command without taking _lockCommandObject, and a failure is only
        /// logged.
        /// </summary>
        public void SetLockMode()
        {
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) setting lock mode failed - adodb connection not open", true, true);
                return;
            }
            _command.Parameters.Clear();
            _command.CommandType = CommandType.Text;
            _command.Connection = _iFxConnection;
            _command.CommandText = "SET LOCK MODE TO WAIT 300";
            try
            {
                _command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.Log("(error) setting lock mode:" + e, true, true);
            }
        }
        /// <summary>
        /// Reconnects by closing and reopening the same connection object; the result is true only
        /// if the state ends up Open. Many methods call it after an execution error and ignore the
        /// result, so the next call works on a fresh session or reports the closed connection.
        /// </summary>
        public bool CycleDatabaseConnection()
        {
            Logger.Log("(warning) attempting to reconnect via ODBC - connection has been lost", true, true);
            if (_iFxConnection == null)
            {
                return false;
            }
            try
            {
                // ADO.NET allows Close on an already closed connection, so this also serves as the
                // first open of a connection that was never opened.
                _iFxConnection.Close();
                _iFxConnection.Open();
            }
            catch (Exception e)
            {
                Logger.Log("(error) failed to reestablish database connectivity in CycleDatabaseConnection:" + e, true, true);
                return false;
            }
            return (_iFxConnection.State == ConnectionState.Open);
        }
        /// <summary>
        /// Builds the text stored in DbFetchResult.SqlQuery for diagnostics. With one parameter
        /// named p whose value is 5, the result is the query, a newline, "Parameters:", a newline,
        /// then "    p = 5" and a newline; with no parameters the query comes back unchanged. The
        /// procedure callers clear Parameters first, so for them only the procedure text appears.
        /// </summary>
        private string GetFullSQLQueryWithParams(string pBaseSqlQuery, IfxCommand pCommand, string pIndentString = "    ")
        {
            string returnString = pBaseSqlQuery;
            if (pCommand.Parameters.Count > 0)
            {
                returnString += Environment.NewLine + "Parameters:" + Environment.NewLine;
                foreach (IfxParameter param in pCommand.Parameters)
                {
                    returnString += string.Format("{0}{1} = {2}{3}", pIndentString, param.ParameterName, param.Value, Environment.NewLine);
                }
            }
            return returnString;
        }

        //gets a configuration value from the configuration views as a string
        public string GetConfigurationString(string pFullConfigurationItemName)
        {
            // An empty name breaks into an attached debugger, is logged, and returns an empty
            // string without querying.
            if (string.IsNullOrEmpty(pFullConfigurationItemName))
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) empty full name value passed into GetConfigurationString on ConnectionADONETDatabaseFunctions", true, true);
                return "";
            }
            Logger.Log("[debug] GetConfigurationString param pFullConfigurationItemName=" + pFullConfigurationItemName, true, false, true, true);
            // Returns the first column of the first matching row; no match yields an empty string
            // with a logged error, since error suppression is off here.
            return GetSingleValueFromQuery("SELECT Value FROM vw_Configuration WHERE FullName=?", false, "", pFullConfigurationItemName);
        }

        /// <summary>
        /// Calls csp_allocatevoicefile with the audit parameters and returns its first result
        /// column. StartNewCommand takes the procedure monitor and ExecuteProc releases it through
        /// CallStoredProc; when StartNewCommand fails no monitor is held and an empty string is
        /// returned.
        /// </summary>
        public string GetRemoteFileName()
        {
            if (!StartNewCommand("csp_allocatevoicefile", true))
            {
                return "";
            }
            string fileName;
            // ExecuteProc closes the parameter list, runs it through CallStoredProc and writes the
            // first result column into fileName.
            DbFetchResult dbResult = ExecuteProc(out fileName);
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) failure fetching remote file name in GetRemoteFileName on ConnectionADONETDatabaseFunctions:" + dbResult.ErrorDetails, true, true);
                return "";
            }
            return fileName;
        }

        /// <summary>
        /// Returns true only when TimeDeleted parses and is at or before the current local time. A
        /// missing row (logged as an error) or a NULL column gives an empty string and false; an
        /// unparsable value or a time in the future also gives false, both breaking into an
        /// attached debugger.
        /// </summary>
        public bool IsStreamFileMarkedDeleted(string pStreamFileName)
        {
            var timeDeletedString = GetSingleValueFromQuery("SELECT TimeDeleted FROM vw_StreamFile WHERE FileName=?", false, "", pStreamFileName ?? "");
            if (timeDeletedString.Length == 0)
            {
                return false;
            }
            DateTime time;
            if (!DateTime.TryParse(timeDeletedString, out time))
            {
                Logger.Log("(error) converting date in IsStreamFileMarkedDeleted:" + timeDeletedString, true, true);
                if (Debugger.IsAttached) { Debugger.Break(); }
                return false;
            }
            if (time.CompareTo(DateTime.Now) <= 0)
            {
                return true;
            }
            if (Debugger.IsAttached) { Debugger.Break(); }
            return false;
        }
        //string passed in must be valid, empty is okay to allow overriding of the min digits
        public static bool IsValidExtension(string pExtension, int pMinimumDigits = 0, bool pAllowBlank = true, bool pDisplayErrorReasons = false)
        {
            if (string.IsNullOrEmpty(pExtension))
            {
                return pAllowBlank;
            }
            pExtension = pExtension.Trim();
            if (pExtension.Length < pMinimumDigits)
            {
                if (pDisplayErrorReasons)
                {
                    MessageBox.Show("Extensions must be at least " + pMinimumDigits + " digits in length");
                }
                return false;
            }
            // Reached with an empty trimmed value only when the minimum is zero, because a
            // positive minimum already rejected it above; whitespace-only input is therefore
            // accepted here even when pAllowBlank is false.
            if (pExtension.Length == 0 && pMinimumDigits == 0)
            {
                return true;
            }
            long longValue;
            if (!long.TryParse(pExtension, out longValue))
            {
                if (pDisplayErrorReasons)
                {
                    MessageBox.Show("Only numbers are allowed for the extension number");
                }
                return false;
            }
            if (longValue < 0)
            {
                if (pDisplayErrorReasons)
                {
                    MessageBox.Show("Only non negative numbers are allowed for the extension number");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps true to 1 and false to 0 for callers that need an integer flag.
        /// </summary>
        public static int IntFromBool(bool pBool)
        {
            if (pBool)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Turns a menu action code into display text. Codes 0, 1 and 3 to 8 map to fixed text,
        /// code 7 adds the alternate number read from the database, and code 2 looks at the
        /// conversation name to describe the routing target, querying the destination object for
        /// some names. Unknown codes and names return an "(error)" string rather than throwing.
        /// </summary>
        public string GetActionDescription(string pConversationName, int pAction, string pDestinationObjectId,
            string pMenuEntryObjectId)
        {
            switch (pAction)
            {
                case 0:
                    return "Ignore Key";
                case 1:
                    return "Hang Up";
                case 3:
                    return "Goto Error Greeting";
                case 4:
                    return "Take Message";
                case 5:
                    return "Skip Greeting";
                case 6:
                    return "Repeat Greeting";
                case 7:
                    // Looks up the transfer number for the menu entry; no row gives an empty
                    // string, which is replaced by the placeholder below, and the lookup logs a
                    // no-rows error since suppression is off.
                    var num = GetSingleValueFromQuery("SELECT TransferNumber FROM vw_AlternateContactNumber WHERE MenuEntryObjectID=?",
                                                      false, "", pMenuEntryObjectId ?? "");
                    if (num.Length == 0)
                    {
                        num = "[EMPTU]";
                    }
                    return "Transfer to alternate contact number:" + num;
                case 8:
                    return "Route from next call routing rule";
                case 2:
                    if (string.IsNullOrEmpty(pConversationName))
                    {
                        return "(error) invalid empty conversaton name passed to GetActionDescription on ConnectionADONETDatabaseFunctions";
                    }
                    string query;
                    // Names are compared lower-cased, so "PHTransfer" and "phtransfer" take the
                    // same branch.
                    switch (pConversationName.ToLower())
                    {
                        case "subsignin":
                            return "Route to user sign in";
                        case "greetingsadministrator":
                            return "Route to Greetings administrator";
                        case "convhotelcheckedout":
                            return "Route to checked out hotel guest conversation";
                        case "convcvmmboxreset":
                            return "Route to Community Voice Mail box reset";
                        case "subsystransfer":
                        case "avconvsystemtransfer":
                            return "Route to user system transfer";
                        case "systemtransfer":
                            return "Route to system transfer";
                        case "easysignin":
                        case "avconveasysignin":
                            return "Route to easy subscriber sign in";
                        case "transferaltcontactnumber":
                            return "Alternate contact number";
                        case "broadcastmessageadministrator":
                            return "Broadcast message administrator";
                        case "ad":
                            query = "SELECT DisplayName, DTMFAccessID FROM vw_DirectoryHandler WHERE ObjectID=?";
                            DataSet ds;
                            // pFailIfNoData is true, so a successful result guarantees a first
                            // table with at least one row before Rows[0] is read below.
                            var result = FillDataSetBlocking(query, out ds, true, pDestinationObjectId ?? "");
                            if (!result.Successful)
                            {
                                return "Invalid Link!";
                            }
                            // Only the first matching row's DisplayName is shown; any further rows
                            // are ignored.
                            return "Route to name lookup handler:" + ds.Tables[0].Rows[0]["DisplayName"];
                        case "phtransfer":
                            query = "SELECT DisplayName, Recipient_SubscriberObjectID, isPrimary FROM vw_CallHandler WHERE ObjectID=?";
                            result = FillDataSetBlocking(query, out ds, true, pDestinationObjectId ?? "");
                            if (!result.Successful)
                            {
                                return "Invalid Link!";
                            }
                            string retVal;
                            // isPrimary is unboxed directly to short, so the column must arrive as
                            // a 16-bit integer. A non-zero value switches the text to the display
                            // name of the subscriber in Recipient_SubscriberObjectID instead of
                            // the handler's own name.
                            if ((short)ds.Tables[0].Rows[0]["isPrimary"] != 0)
                            {
                                num =
                                    GetSingleValueFromQuery(
                                        "SELECT DisplayName from vw_Subscriber WHERE ObjectId=?", false, "",
                                        ds.Tables[0].Rows[0]["Recipient_SubscriberObjectID"].ToString());
                                // An empty subscriber lookup (no row, logged as an error) still
                                // yields readable text with "(empty)" in place of the name.
                                retVal = num.Length > 0 ? "Ring phone for subscriber:" + num : "Ring phone for subscriber: (empty)";
                            }
                            else
                            {
                                retVal = "Ring phone for call handler=" + ds.Tables[0].Rows[0]["DisplayName"];
                            }

                            return retVal;
                        case "phgreeting":
                            query = "SELECT DisplayName, isPrimary, Recipient_SubscriberObjectID FROM vw_CallHandler WHERE ObjectID=?";
                            result = FillDataSetBlocking(query, out ds, true, pDestinationObjectId ?? "");
                            if (!result.Successful)
                            {
                                return "Invalid Link!";
                            }
                            if ((short)ds.Tables[0].Rows[0]["isPrimary"] != 0)
                            {
                                num = GetSingleValueFromQuery(
                                    "SELECT DisplayName from vw_Subscriber WHERE ObjectId=?", false, "",
                                    ds.Tables[0].Rows[0]["Recipient_SubscriberObjectID"].ToString());
                                retVal = num.Length > 0 ? "Send to greeting for subscriber:" + num : "Send to greeting for subscriber: (empty)";
                            }
                            else
                            {
                                retVal = "Send to greeting for call handler=" + ds.Tables[0].Rows[0]["DisplayName"];
                            }
                            return retVal;
                        case "phinterview":
                        case "chinterview":
                            query = "SELECT DisplayName FROM vw_InterviewHandler WHERE ObjectID=?";
                            // The no-row case is suppressed here and "Invalid Link!" comes back as
                            // the value, so an unknown destination reads "Send to
                            // interviewer:Invalid Link!".
                            num = GetSingleValueFromQuery(query, true, "Invalid Link!", pDestinationObjectId ?? "");

                            return "Send to interviewer:" + num;

                        default:
                            if (Debugger.IsAttached) { Debugger.Break(); }
                            Logger.Log(
                                "(error) unknown conversation name encountered in ConstructActionDescription on ConnectionADONETDatabaseFunctions:" +
                                pConversationName, true, true);
                            return "(error) invalid conversation name:" + pConversationName;
                    }
                default:
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    Logger.Log(
                        "(error) unknown action ID encountered in ConstructActionDescription on ConnectionADONETDatabaseFunctions:" +
                        pAction, true, true);
                    return "(error) invalid action ID:" + pAction;
            }
        }

        /// <summary>
        /// Returns the key column names for a table or view name, matched case-insensitively. Most
        /// tbl_ and vw_ pairs share one entry; names not listed fall through to "objectid";
        /// vw_directorystatus and the two vw_subscriberexternalservicemap_nocos views return an
        /// empty list, as does an empty or null name.
        /// </summary>
        public static List<string> GetUniqueColumnForTable(string pTableName)
        {
            List<string> returnList = new List<string>();
            if (string.IsNullOrEmpty(pTableName))
            {
                Logger.Log("(error) empty pTableName passed to GetUniqueColumnForTable on ConnectionODBCDatabaseFunctons", true, true);
                return returnList;
            }
            // Example: "VW_Greeting" lower-cases to "vw_greeting" and yields callhandlerobjectid
            // and greetingtype, while "tbl_location" is not listed and yields objectid.
            switch (pTableName.ToLower())
            {
                case "tbl_broadcastmessagerecipient":
                case "vw_broadcastmessagerecipient":
                    returnList.Add("BroadcastMessageObjectID");
                    returnList.Add("SubscriberObjectID");
                    break;
                case "tbl_callactionparentobjectmap":
                case "vw_callactionparentobjectmap":
                    returnList.Add("LocalizationKey");
                    break;
                case "tbl_conversation":
                case "vw_conversation":
                    returnList.Add("ConversationName");
                    break;
                case "tbl_directoryhandlerpromptstreamfile":
                case "vw_directoryhandlerpromptstreamfile":
                    returnList.Add("StreamFileObjectID");
                    break;
                case "tbl_dispatchmessage":
                    returnList.Add("MessageObjectID");
                    break;
                case "tbl_externalserviceserver":
                case "vw_externalserviceserver":
                    returnList.Add("ExternalServiceObjectID");
                    break;
                case "tbl_greeting":
                case "vw_greeting":
                case "vw_greetingdisplay":
                    returnList.Add("callhandlerobjectid");
                    returnList.Add("greetingtype");
                    break;
                case "tbl_greetingstreamfile":
                case "vw_greetingstreamfile":
                    returnList.Add("StreamFileObjectID");
                    break;
                case "tbl_hospitalityguest":
                case "vw_hospitalityguest":
                    returnList.Add("GuestID");
                    break;
                case "tbl_installedlanguage":
                case "vw_installedlanguage":
                    returnList.Add("LanguageCode");
                    returnList.Add("LanguageType");
                    break;
                case "tbl_interviewquestion":
                case "vw_interviewquestion":
                    returnList.Add("interviewhandlerobjectid");
                    returnList.Add("questionnumber");
                    break;
                case "tbl_languagemap":
                case "vw_languagemap":
                    returnList.Add("LanguageCode");
                    break;
                case "tbl_localizedtext":
                case "vw_localizedtext":
                    returnList.Add("localizationKey");
                    break;
                case "tbl_loggerjavamapping":
                case "vw_loggerjavamapping":
                    returnList.Add("classes");
                    returnList.Add("flag");
                    break;
                case "tbl_mailboxmap":
                case "vw_mailboxmap":
                    returnList.Add("UserObjectID");
                    break;
                case "tbl_mediaportconfigstate":
                    returnList.Add("mediaportObjectID");
                    break;
                case "tbl_mediaportgroupconfigstate":
                    returnList.Add("MediaPortGroupObjectID");
                    break;
                case "tbl_notificationrulecriteria":
                case "tbl_notificationruleevent":
                case "vw_notificationrulecriteria":
                case "vw_notificationruleevent":
                    returnList.Add("NotificationRuleObjectID");
                    break;
                case "tbl_personalcontactphone":
                case "vw_personalcontactphone":
                case "vw_personalcontactphonenumber":
                    returnList.Add("personalContactObjectID");
                    break;
                case "tbl_postgreetingrecordingstreamfile":
                case "vw_postgreetingrecordingstreamfile":
                    returnList.Add("StreamFileObjectID");
                    break;
                case "tbl_privilegeoperationmap":
                    returnList.Add("ID");
                    break;
                case "tbl_roleprivilegemap":
                    returnList.Add("RoleObjectID");
                    returnList.Add("PrivalegeObjectID");
                    break;
                case "tbl_schedulesetmembermap":
                case "vw_schedulesetmembermap":
                    returnList.Add("ScheduleSetObjectID");
                    break;
                case "tbl_schemainformation":
                case "vw_schemainformation":
                    returnList.Add("product");
                    break;
                case "tbl_subscribertimelastcall":
                case "vw_subscribertimelastcall":
                    returnList.Add("SubscriberObjectID");
                    break;
                case "tbl_taskcontext":
                    returnList.Add("Name");
                    returnList.Add("TaskPeriodicObjectID");
                    break;
                case "tbl_taskdefinition":
                    returnList.Add("name");
                    break;
                case "tbl_timezone":
                case "vw_timezone":
                    returnList.Add("tzname");
                    break;
                case "tbl_transferoption":
                case "vw_transferoption":
                case "vw_transferoptiondisplay":
                    returnList.Add("CallHandlerObjectID");
                    returnList.Add("TransferOptionType");
                    break;
                case "tbl_usercredentialhistory":
                case "vw_usercredentialhistory":
                    returnList.Add("UserObjectID");
                    returnList.Add("CredentialType");
                    returnList.Add("ChangeID");
                    break;
                case "vw_chk_mediaport_portsneedrestart":
                    returnList.Add("VMSServerObjectID");
                    break;
                case "vw_chk_mediaportgroup_nommwinoffcodes":
                    returnList.Add("displayname");
                    break;
                case "vw_chk_mediaswitch_nomwi":
                case "vw_chk_mediaswitch_noportsanswer":
                case "vw_chk_mediaswitch_noportsnotification":
                case "vw_chk_mediaswitch_noportstrap":
                    returnList.Add("mediaswitchObjectID");
                    break;
                case "vw_configuration_advsetting_api":
                case "vw_configuration_advsetting_conversations":
                case "vw_configurationvalue":
                case "vw_configuration_advsetting_cpca":
                case "vw_configuration_advsetting_ethicalfirewall":
                case "vw_configuration_advsetting_exceptions":
                case "vw_configuration_advsetting_externalservices":
                case "vw_configuration_advsetting_gax":
                case "vw_configuration_advsetting_groupware":
                case "vw_configuration_advsetting_ldap":
                case "vw_configuration_advsetting_messaging":
                case "vw_configuration_advsetting_networking":
                case "vw_configuration_advsetting_reports":
                case "vw_configuration_advsetting_rss":
                case "vw_configuration_advsetting_sa":
                case "vw_configuration_advsetting_securemessaging":
                case "vw_configuration_advsetting_speechtotext":
                case "vw_configuration_advsetting_srm":
                case "vw_configuration_advsetting_systemsetup":
                case "vw_configuration_advsetting_telephony":
                case "vw_configuration_advsetting_throttle":
                case "vw_configuration_advsetting_trap":
                case "vw_configuration_logmgr":
                    returnList.Add("FullName");
                    break;
                case "vw_currentprivileges":
                    returnList.Add("operationname");
                    returnList.Add("UserObjectID");
                    break;
                case "vw_dbinfo":
                    returnList.Add("name");
                    break;
                case "vw_feedercontactobjects":
                case "vw_feederlistobjects":
                case "vw_feederpartitionobjects":
                case "vw_feedersearchspaceobjects":
                case "vw_feederuserobjects":
                    returnList.Add("usn");
                    break;
                case "vw_ipaddressaccesslist_composite":
                    returnList.Add("smtpserverobjectid");
                    break;
                case "vw_licensecount":
                    returnList.Add("tagname");
                    break;
                case "vw_mailbox":
                case "vw_mailboxcos":
                    returnList.Add("MailboxID");
                    break;
                case "vw_mediaport_summarybyvmsserver":
                    returnList.Add("VMSServerObjectID");
                    break;
                case "vw_mediaport_usingmediaremoteservice":
                case "vw_mediaportconfigstate":
                    returnList.Add("MediaPortObjectID");
                    break;
                case "vw_mediaportgroup_resetrequest":
                    returnList.Add("MediaPortGroupObjectID");
                    break;
                case "vw_mediaswitch_portsanswerbyvmserver":
                case "vw_mediaswitch_portsmwibyvmserver":
                case "vm_mediaswitch_portsnotificationbyvmsserver":
                case "vm_mediaswitch_portstrapbyvmsserver":
                    returnList.Add("MediaSwitchObjectID");
                    break;
                case "vw_notificationallactivedevices":
                    returnList.Add("SubscriberObjectID");
                    returnList.Add("DeviceDisplayName");
                    break;
                case "vw_roleprivilegemap":
                    returnList.Add("Privilegeobjectid");
                    returnList.Add("RoleObjectID");
                    break;
                case "vw_smtpaddressdup":
                case "vw_smtpaddressunresolvable":
                    returnList.Add("smtpaddress");
                    break;
                case "vw_subscribercalendarcache":
                    returnList.Add("subscriberobjectid");
                    break;
                case "vw_subscriberdependency":
                    returnList.Add("DependentEntityObjectID");
                    returnList.Add("DependencyType");
                    break;
                case "vw_subscriberpolicy":
                    returnList.Add("Alias");
                    break;

                case "vw_dbspaces":
                    returnList.Add("name");
                    break;
                case "vw_tableinformation":
                case "vw_taskcontext":
                case "vw_taskdefinition":
                    returnList.Add("name");
                    break;
                case "vw_taskdefinitionresult_admin":
                    returnList.Add("taskResultObjectID");
                    break;
                case "vw_usermailboxmap":
                    returnList.Add("userObjectID");
                    break;
                case "vw_userprimarysmtpaddress":
                    returnList.Add("userObjectID");
                    break;
                // These three cases break with nothing added, so the caller gets an empty list
                // rather than the objectid default.
                case "vw_directorystatus":
                    break;
                case "vw_subscriberexternalservicemap_nocos_mbxsynch":
                    break;
                case "vw_subscriberexternalservicemap_nocos_tts":
                    break;
                default:
                    //base object Views
                    returnList.Add("objectid");
                    break;
            }
            return returnList;
        }

        /// <summary>
        /// Delegate used to run CloseSplash again on the splash screen's own UI thread.
        /// </summary>
        private delegate void CloseSplashDelegate();

        /// <summary>
        /// Called from a background worker when its fetch finishes. A form can only be closed on
        /// the thread that owns it, so off that thread the call is marshalled with Invoke and runs
        /// again there; closing the form ends the ShowDialog call that the fetch method is blocked
        /// in.
        /// </summary>
        private void CloseSplash()
        {
            if (_splashScreen == null)
            {
                return;
            }
            if (_splashScreen.InvokeRequired)
            {
                _splashScreen.Invoke(new CloseSplashDelegate(CloseSplash));
            }
            else
            {
                _splashScreen.Close();
            }
        }

        public bool ConnectionConversationNameExists(string pConversationName)
        {
            // Counts conversations whose lower-cased name equals the lower-cased argument, so the
            // test is case-insensitive on both sides. pConversationName must not be null because
            // ToLower is called on it directly.
            return GetCount("SELECT COUNT(*) FROM vw_Conversation WHERE fn_tolower(ConversationName)=?", pConversationName.ToLower()) > 0;
        }
        #endregion //connection functions and utilities
        #region utilitiy functions
        /// <summary>
        /// Fills a combo box with ConnectionObject items from "SELECT &lt;id column&gt; as
        /// ObjectID, &lt;display column&gt; as DisplayName FROM &lt;view&gt;". The view, the column
        /// names and pWhereClause go into the SQL text as given; only the location filter is bound
        /// as a parameter. An optional first item with an empty ObjectId provides a default choice.
        /// </summary>
        public void FillComboBoxWithObjects(ComboBox pComboBox, string pViewName, string pDisplayStringColumnName,
            string pUniqueIdColumnName, bool pLocalOnly = true, string pWhereClause = "", string pDefaultItemDescription = "",
            bool pLogWarningForNoData = true)
        {
            if (pComboBox == null)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                return;
            }
            // Clearing first means a failed query leaves the box empty apart from the optional
            // default item.
            pComboBox.Items.Clear();
            if (pDefaultItemDescription.Length > 0)
            {
                ConnectionObject defaultItem = new ConnectionObject(pDefaultItemDescription, "");
                pComboBox.Items.Add(defaultItem);
            }

            IfxDataReader dataReader;
            var queryParams = new List<object>();
            string queryString = "SELECT " + pUniqueIdColumnName + " as ObjectID, " + pDisplayStringColumnName + " as DisplayName FROM " + pViewName;
            if (!string.IsNullOrEmpty(pWhereClause))
            {
                queryString += " WHERE " + pWhereClause;
            }
            // The location filter joins with WHERE or AND depending on whether a clause was
            // already added; for example view v, clause "a=1" and local only give "... FROM v
            // WHERE a=1 AND LocationObjectID=?".
            if (pLocalOnly)
            {
                queryString += (string.IsNullOrEmpty(pWhereClause) ? " WHERE " : " AND ") + "LocationObjectID=?";
                queryParams.Add(PrimaryLocationObjectId ?? "");
            }
            // pFailIfNoData is false, so the reader has not been advanced and the first Read below
            // sees the first row. A failed fetch is logged and processing continues with whatever
            // reader came back, normally null, which takes the no-data branch.
            var dbResult = FillDataReader(queryString, out dataReader, false, queryParams.ToArray());
            if (!dbResult.Successful)
            {
                Logger.Log("(error) Fetching data in FillComboBoxWithObjects on ConnectionADONETDatabaseFunctions with query=" + queryString + "\nError=" + dbResult.ErrorDetails, true, true);
            }
            if (dataReader != null && dataReader.Read())
            {
                do
                {
                    pComboBox.Items.Add(new ConnectionObject(dataReader["DisplayName"].ToString(), dataReader["ObjectID"].ToString()));
                } while (dataReader.Read());
                // Index 0 is the default item when one was added, otherwise the first row.
                // SelectedIndex is set only when rows were read, so with no rows the default item
                // stays unselected.
                pComboBox.SelectedIndex = 0;
            }
            else
            {
                if (pLogWarningForNoData)
                {
                    Logger.Log("(info) No objects found in FillComboBoxWithObjects on ConnectionADONETDatabaseFunctions using query=" + queryString, true, true);
                }
            }
            if (dataReader != null)
            {
                // The reader belongs to the shared command and stays open until this point,
                // because FillDataReader released its monitor before returning it.
                dataReader.Close();
            }
        }

        /// <summary>
        /// Returns the ObjectId of the selected ConnectionObject, or an empty string for a null
        /// box, an empty box, no selection or a call from a non-UI thread; the cross-thread case
        /// returns without touching the control and without logging.
        /// </summary>
        public static string GetIdFromCurrentComboBoxItem(ComboBox pComboBox)
        {
            if (pComboBox == null)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) NULL reference for ComboBox passed to GetIDFromCurrentComboBoxItem on ConnectionADONETDatabaseFunctions", true, true);
                return "";
            }
            if (pComboBox.InvokeRequired)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                return "";
            }
            if (pComboBox.Items.Count < 1)
            {
                //error - empty combo box
                return "";
            }

            var specCurrent = pComboBox.SelectedItem as ConnectionObject;
            if (specCurrent == null)
            {
                Logger.Log("(error) pulling ObjectId from the currently selected item from ComboBox: " + pComboBox.Name + " in GetIDFromCurrentComboBoxItem on ConnectionADONETDatabaseFunctions", true, true);
                return "";
            }
            return specCurrent.ObjectId;
        }

        public static bool SetSelectedComboBoxItemById(ComboBox pComboBox, string pUniqueId)
        {
            if (pComboBox == null)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) NULL reference for ComboBox passed to SetSelectedComboBoxItemById on ConnectionADONETDatabaseFunctions", true, true, false, false, true);
                return false;
            }
            if (pComboBox.Items.Count < 1)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) Empty ComboBox passed to SetSelectedComboBoxItemById on ConnectionADONETDatabaseFunctions", true, true, false, false, true);
                return false;
            }
            // Scans items in order and selects the first ConnectionObject whose ObjectId matches
            // by ordinal, case-sensitive comparison; other item types are skipped. Returns false
            // when nothing matches, leaving the selection unchanged.
            foreach (var o in pComboBox.Items)
            {
                var currentCon = o as ConnectionObject;
                if (currentCon != null && currentCon.ObjectId.Equals(pUniqueId))
                {
                    pComboBox.SelectedItem = o;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same ordinal scan as SetSelectedComboBoxItemById, but returns the item's display text
        /// through ToString without changing the selection, or an empty string when no item
        /// matches.
        /// </summary>
        public static string GetComboBoxDisplayNameByItemId(ComboBox pComboBox, string pUniqueId)
        {
            if (pComboBox == null)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) NULL reference for ComboBox passed to GetComboBoxDisplayNameByItemId on ConnectionADONETDatabaseFunctions", true, true, false, false, true);
                return "";
            }
            if (pComboBox.Items.Count < 1)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) Empty ComboBox passed to GetComboBoxDisplayNameByItemId on ConnectionADONETDatabaseFunctions", true, true, false, false, true);
                return "";
            }
            foreach (var o in pComboBox.Items)
            {
                var currentCon = o as ConnectionObject;
                if (currentCon != null && currentCon.ObjectId.Equals(pUniqueId))
                {
                    return currentCon.ToString();
                }
            }
            return "";
        }
        #endregion //utility functions
        #region database manipulation functions
        #region execute stored procedure functions
        /// <summary>
        /// Begins a stored-procedure call. It reconnects if needed, then waits up to LockWaitTimeMs
        /// for _lockProcBuildObject and keeps it on success; each false return happens with the
        /// monitor not held. With audit info the text becomes "execute procedure name (
        /// pAuditAlias='login',pAuditComponent='app'," since both values go through the string
        /// AddCommandParam as VarChar, which leaves out an empty value.
        /// </summary>
        public bool StartNewCommand(string pProcedureName, bool pIncludeAuditInfo = true)
        {
            Logger.Log("[debug] enter StartNewCommand", true, true, false, true);
            if (string.IsNullOrEmpty(pProcedureName))
            {
                Logger.Log("(error) empty procedure name passed to StartNewCommand on ConnectionADONETDatabaseFunctions");
                return false;
            }
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (!CycleDatabaseConnection())
                {
                    Logger.Log("(error) IfxConnection is not active or attached in StartNewCommand on ConnectionADONETDatabaseFunctions");
                    return false;
                }
            }
            // The monitor stays held after this method returns; it is released by CallStoredProc's
            // or CallStoredProcNoRet's second Exit, by GetProcString or by ClearProcMonitor.
            bool returnValue = Monitor.TryEnter(_lockProcBuildObject, LockWaitTimeMs);
            if (!returnValue)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) Could not get lock to db access in StartNewCommand");
                return false;
            }
            _lockCountProc++;

            Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
            // Trim removes stray spaces around the name. If no parameter is added, the space after
            // "(" becomes the last character, which the closing methods strip, giving "execute
            // procedure name ()".
            _commandString = "execute procedure " + pProcedureName.Trim() + " ( ";

            if (pIncludeAuditInfo)
            {
                AddCommandParam("pAuditAlias", IfxType.VarChar, _netAdoLogin, false);
                AddCommandParam("pAuditComponent", IfxType.VarChar, Logger.ApplicationName, false);
            }
            return true;
        }

        /// <summary>
        /// Appends one name=value pair as literal SQL text, because procedure calls are sent as
        /// plain text with no bound parameters. A null value is logged and skipped, and an empty
        /// value is skipped when pAddOnlyIfNonEmpty is set. Each appended pair ends with a comma
        /// that ExecuteProc or GetProcString later replaces with the closing parenthesis.
        /// </summary>
        public void AddCommandParam(string pParamName, IfxType pIfxType, string pValue, bool pAddOnlyIfNonZero = false, bool pAddOnlyIfNonEmpty = true)
        {
            if (string.IsNullOrEmpty(pParamName))
            {
                Logger.Log("(error) empty pParamName passed to AddCommandParam in ConnectionADONETDatabaseFunctions", true, true);
                return;
            }
            if (pValue == null)
            {
                Logger.Log("(error) null value passed to AddCommandParam for param name=" + pParamName, true, true);
                return;
            }
            // Uses the non-short-circuit &, so both sides are evaluated; with two plain booleans
            // the result equals that of &&.
            if (string.IsNullOrEmpty(pValue) & pAddOnlyIfNonEmpty)
            {
                Logger.Log("[debug] empty pValue passed to AddCommandParam in ConnectionADONETDatabaseFunctions", true, true, false, true);
                return;
            }
            // The duplicate test is a substring match on "name=", so it also fires when an
            // existing name ends with the new one, for example adding ID after pObjectID. The
            // warning does not stop the append.
            if (_commandString.Contains(pParamName + "="))
            {
                Logger.Log("(warning) duplicate parameter may be included:" + pParamName + "=" + pValue + ", in full command= " + _commandString, true, true);
                if (Debugger.IsAttached) { Debugger.Break(); }
            }

            // The text NULL in any letter case becomes an SQL NULL rather than the string "NULL";
            // for LVarChar and NVarChar the NULL carries the same lvarchar cast used for their
            // non-null values.
            if (string.Compare("NULL", pValue, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (pIfxType == IfxType.LVarChar | pIfxType == IfxType.NVarChar)
                {
                    _commandString += pParamName + "=NULL::lvarchar,";
                }
                else
                {
                    _commandString += pParamName + "=NULL,";
                }
            }
            else
            {
                switch (pIfxType)
                {
                    case IfxType.NVarChar:
                    case IfxType.LVarChar:
                        // The value passes through QuerySafe before being quoted, and the
                        // ::lvarchar cast follows the closing quote, so pNote gives
                        // pNote='<value>'::lvarchar, in the command text.
                        var realValue = pValue.QuerySafe();
                        _commandString += pParamName + "='" + realValue + "'::lvarchar,";
                        break;
                    case IfxType.DateTime:
                        DateTime date;
                        // The date text is parsed with the current culture and rewritten with
                        // InformixDateFormatString; a value that does not parse is logged and
                        // nothing is appended.
                        if (!DateTime.TryParse(pValue, out date))
                        {
                            if (Debugger.IsAttached) { Debugger.Break(); }
                            Logger.Log("(error) parsing date value in AddCommandParam string version:" + pValue, true, true);
                            return;
                        }
                        realValue = date.ToString(InformixDateFormatString);
                        _commandString += pParamName + "='" + realValue + "'::datetime year to fraction,";
                        break;
                    case IfxType.SmallInt:
                    case IfxType.Integer:
                    case IfxType.BigInt:
                        //integer value - check for a value of empty or 0 for functionality
                        long iValue;
                        // Example: " 007 " trims to "007", parses to 7 and is appended as pX=007,
                        // keeping the caller's digits; "0" with pAddOnlyIfNonZero is dropped;
                        // "abc" is logged and dropped.
                        if (!long.TryParse(pValue.Trim(), out iValue))
                        {
                            if (Debugger.IsAttached) { Debugger.Break(); }
                            Logger.Log("(error) Invalid integer value passed into AddCommandParam - strValue=" + pValue + ", Param name=" + pParamName, true, true);
                            return;
                        }
                        if (pAddOnlyIfNonZero & iValue == 0)
                        {
                            //do not add to the command string
                            return;
                        }
                        _commandString += pParamName + "=" + pValue.Trim() + ",";
                        break;
                    case IfxType.Boolean:
                        // Accepted spellings: "1" and any letter case of "true" give 1; "0", any
                        // case of "false" and every other text, such as "yes", give 0.
                        if (pValue.Equals("1"))
                        {
                            _commandString += pParamName + "=1,";
                            return;
                        }
                        bool tmpBool;
                        if (bool.TryParse(pValue, out tmpBool))
                        {
                            if (tmpBool)
                            {
                                _commandString += pParamName + "=1,";
                            }
                            else
                            {
                                _commandString += pParamName + "=0,";
                            }
                        }
                        else
                        {
                            _commandString += pParamName + "=0,";
                        }
                        break;
                    default:
                        // Types without a case of their own, such as VarChar, are quoted without a
                        // cast. An empty value only reaches here when pAddOnlyIfNonEmpty is false,
                        // and is still left out.
                        realValue = pValue.QuerySafe();
                        if (pValue.Length > 0)
                        {
                            _commandString += pParamName + "='" + realValue + "',";
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Integer convenience overload: a zero is dropped when pAddOnlyIfNonZero is set; otherwise
        /// the value is widened to long and formatted by the long overload.
        /// </summary>
        public void AddCommandParam(string pParamName, IfxType pIfxType, int pValue, bool pAddOnlyIfNonZero = false)
        {
            if (string.IsNullOrEmpty(pParamName))
            {
                Logger.Log("(error) empty pParamName passed to AddCommandParam integer type in ConnectionADONETDatabaseFunctions", true, true);
                return;
            }
            if (pAddOnlyIfNonZero & pValue == 0)
            {
                return;
            }
            AddCommandParam(pParamName, pIfxType, (long)pValue, false);
        }

        /// <summary>
        /// Threshold overload: the value is added only when it is at least
        /// pAddOnlyIfGreaterThanOrEqualTo, so threshold 1 drops 0 and -3 but keeps 5. The final
        /// call passes false as a bool, so it resolves to the long/bool overload rather than back
        /// to this one.
        /// </summary>
        public void AddCommandParam(string pParamName, IfxType pIfxType, long pValue, int pAddOnlyIfGreaterThanOrEqualTo)
        {
            if (string.IsNullOrEmpty(pParamName))
            {
                Logger.Log("(error) empty pParamName passed to AddCommandParam integer type in ConnectionADONETDatabaseFunctions", true, true);
                return;
            }
            if (pValue < pAddOnlyIfGreaterThanOrEqualTo)
            {
                return;
            }
            AddCommandParam(pParamName, pIfxType, pValue, false);
        }

        /// <summary>
        /// Writes a boolean as 1 or 0 for the integer and Boolean types; any other type is logged
        /// and nothing is appended.
        /// </summary>
        public void AddCommandParam(string pParamName, IfxType pIfxType, bool pValue)
        {
            if (string.IsNullOrEmpty(pParamName))
            {
                Logger.Log("(error) empty pParamName passed to AddCommandParam bolean type in ConnectionADONETDatabaseFunctions", true, true);
                return;
            }
            switch (pIfxType)
            {
                case IfxType.SmallInt:
                case IfxType.Integer:
                case IfxType.BigInt:
                case IfxType.Boolean:
                    if (pValue)
                    {
                        _commandString += pParamName + "=1,";
                    }
                    else
                    {
                        _commandString += pParamName + "=0,";
                    }
                    break;
                default:
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    Logger.Log("(error) invalid DBType passed to AddcommandParam for boolean value on ConnectionADONetDatabaseFunctions.cs:" + pIfxType, true, true);
                    break;
            }
        }

        /// <summary>
        /// Integer types, including Int8 which the string overload has no case for, are written as
        /// plain digits, for example pX=-3. Boolean maps zero to 0 and any other value to 1, so -2
        /// gives 1. Other types are logged and skipped.
        /// </summary>
        public void AddCommandParam(string pParamName, IfxType pIfxType, long pValue, bool pAddOnlyIfNonZero = false)
        {
            if (string.IsNullOrEmpty(pParamName))
            {
                Logger.Log("(error) empty pParamName passed to AddCommandParam long type in ConnectionADONETDatabaseFunctions", true, true);
                return;
            }
            if (pAddOnlyIfNonZero & pValue == 0)
            {
                return;
            }
            switch (pIfxType)
            {
                case IfxType.SmallInt:
                case IfxType.Integer:
                case IfxType.Int8:
                case IfxType.BigInt:
                    _commandString += pParamName + "=" + pValue + ",";
                    break;
                case IfxType.Boolean:
                    if (pValue == 0)
                    {
                        _commandString += pParamName + "=0,";
                    }
                    else
                    {
                        _commandString += pParamName + "=1,";
                    }
                    break;
                default:
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    Logger.Log("(error) invalid DBType passed to AddcommandParam for integer value on ConnectionADONetDatabaseFunctions.cs:" + pIfxType, true, true);
                    break;
            }

        }

        /// <summary>
        /// Formats the value with InformixDateFormatString, so fractional seconds are dropped even
        /// though the cast would accept them.
        /// </summary>
        public void AddCommandParam(string pParamName, IfxType pIfxType, DateTime pValue)
        {
            if (string.IsNullOrEmpty(pParamName))
            {
                Logger.Log("(error) empty pParamName passed to AddCommandParam Date type in ConnectionADONETDatabaseFunctions", true, true);
                return;
            }
            if (pIfxType != IfxType.DateTime)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) invalid IfxType value passed to AddcommandParam for DateTime value on ConnectionADONetDatabaseFunctions.cs:" + pIfxType, true, true);
                return;
            }
            string realValue = pValue.ToString(InformixDateFormatString);
            _commandString += pParamName + "='" + realValue + "'::datetime year to fraction,";
        }

        //execute a stored procedure with no output value
        public DbFetchResult ExecuteProc()
        {
            //remove trailing comma
            _commandString = _commandString.Remove(_commandString.Length - 1);
            // The removed character is the trailing comma of the last parameter, or the space
            // after "(" when none was added, so "execute procedure p ( a=1," becomes "execute
            // procedure p ( a=1)". CallStoredProcNoRet then performs two releases, one of which
            // ends StartNewCommand's hold.
            _commandString += ")";
            //execute
            return CallStoredProcNoRet(_commandString);
        }
        //execute a stored procedure with single output value - view results
        public DbFetchResult ExecuteProc(out string pObjectIdReturn, string pObjectIdColumnName = "", bool pIgnoreReturnValue = false)
        {
            //remove trailing comma
            _commandString = _commandString.Remove(_commandString.Length - 1);
            // Same closing step as the no-result version; CallStoredProc then returns the first
            // column, or the named column, of the result row in pObjectIdReturn.
            _commandString += ")";
            //execute
            return CallStoredProc(_commandString, out pObjectIdReturn, pObjectIdColumnName, pIgnoreReturnValue);
        }

        /// <summary>
        /// Runs the finished procedure text and returns one value from the first row. It enters
        /// _lockProcBuildObject again, which succeeds at once on the thread that ran
        /// StartNewCommand, and calls Exit twice: once in the inner finally for its own entry and
        /// once in the outer finally, which ends the StartNewCommand hold on every path, including
        /// the early returns before the inner entry.
        /// </summary>
        private DbFetchResult CallStoredProc(string pExecuteString, out string pObjectIdReturn, string pObjectIdColumnName = "", bool pIgnoreReturnValue = false)
        {
            IfxDataReader dataReader = null;
            pObjectIdReturn = "";
            Logger.Log("[debug] Entering CallStoredProc in ConnectionADONETDatabaseFunctions, pExecuteString=:" + pExecuteString, true, false, true, true);
            DbFetchResult returnValue = new DbFetchResult();
            // Successful starts true and each failure path sets it false with ErrorDetails;
            // SqlQuery is filled only on execution or read failures.
            returnValue.Successful = true;
            returnValue.ErrorDetails = "";

            try
            {
                if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
                {
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    if (!CycleDatabaseConnection())
                    {
                        returnValue.ErrorDetails = "ODBC Connection to server is closed.";
                        returnValue.Successful = false;
                        Logger.Log("(error) IfxConnection is not open in CallStoredProc");
                        return returnValue;
                    }
                }
                if (string.IsNullOrEmpty(pExecuteString))
                {
                    returnValue.ErrorDetails = "(error) invalid executeString value passed into CallSToredPRoc on ConnectionODBCDatabseFunctions: empty string";
                    returnValue.Successful = false;
                    return returnValue;
                }
                bool returnResult = Monitor.TryEnter(_lockProcBuildObject, LockWaitTimeMs);
                if (!returnResult)
                {
                    Logger.Log("(error) Could not get lock to db access in CallStoredProc");
                    returnValue.ErrorDetails = "Could not get lock for db access";
                    returnValue.Successful = false;
                    return returnValue;
                }
                _lockCountProc++;
                Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
                try
                {
                    _command.Parameters.Clear();
                    _command.Connection = _iFxConnection;
                    _command.CommandType = CommandType.Text;
                    _command.CommandText = pExecuteString;
                    try
                    {
                        // SingleRow tells the provider that only the first row is needed, since
                        // only one value is read from it.
                        dataReader = _command.ExecuteReader(CommandBehavior.SingleRow);
                        Logger.Log("[debug] command execution complete", true, false, false, true);
                    }
                    catch (Exception e)
                    {
                        // A rejected PIN change is recognised by its message text and returns a
                        // warning result without breaking into the debugger, logging or
                        // reconnecting. Any other execution error is logged, closes the reader if
                        // one exists and cycles the connection.
                        if (e.Message.Contains("The credential matches a previous credential"))
                        {
                            returnValue.Successful = false;
                            returnValue.ErrorDetails =
                                "(warning) the PIN for the subscriber password matches a previous PIN for this user - the authentication rules do not allow for this, PIN has not been reset.  Informix return=" + e.Message;
                            returnValue.SqlQuery = GetFullSQLQueryWithParams(pExecuteString, _command);
                            //do no error dumping for that 
                            return returnValue;
                        }
                        else
                        {
                            if (Debugger.IsAttached) { Debugger.Break(); }
                            returnValue.Successful = false;
                            returnValue.ErrorDetails = "CallStoredProc on ConnectionADONETDatabaseFunctions returned error on execute: \n" + e.Message;
                            returnValue.SqlQuery = GetFullSQLQueryWithParams(pExecuteString, _command);
                            Logger.Log("(error) " + returnValue.ErrorDetails, true, true);
                            if (dataReader != null)
                            {
                                dataReader.Close();
                            }
                            // Reconnecting here gives the next command a fresh session; the return
                            // still passes through both finally blocks, so both releases happen.
                            CycleDatabaseConnection();
                            return returnValue;
                        }
                    }
                    if (dataReader == null)
                    {
                        if (Debugger.IsAttached) { Debugger.Break(); }
                        returnValue.Successful = false;
                        returnValue.ErrorDetails = "No ObjectID returned in CallStoredProc on ConnectionADONETDatabaseFunctions";
                        returnValue.SqlQuery = GetFullSQLQueryWithParams(pExecuteString, _command);
                        Logger.Log("(error) " + returnValue.ErrorDetails, true, true);
                        return returnValue;
                    }
                    if (!returnValue.Successful)
                    {
                        dataReader.Close();
                        return returnValue;
                    }
                    try
                    {
                        // Successful takes the result of Read, so a procedure that returns no row
                        // is reported as a failure.
                        returnValue.Successful = dataReader.Read();
                    }
                    catch (Exception e)
                    {
                        // With pIgnoreReturnValue set, an exception while reading leaves the
                        // result successful with an empty pObjectIdReturn, for procedures whose
                        // result row does not matter.
                        if (!pIgnoreReturnValue)
                        {
                            returnValue.Successful = false;
                            returnValue.ErrorDetails = "Stored Procedure raised an error enumerating return values: " + e.Message;
                            returnValue.SqlQuery = GetFullSQLQueryWithParams(pExecuteString, _command);
                        }
                        dataReader.Close();
                        return returnValue;
                    }
                    // An empty column name reads the first column by position; otherwise the named
                    // column is read, and an exception there is caught by the enclosing handler,
                    // which marks the result failed.
                    if (pObjectIdColumnName.Length == 0)
                    {
                        try
                        {
                            pObjectIdReturn = dataReader[0].ToString();
                        }
                        catch (Exception e)
                        {
                            returnValue.Successful = false;
                            returnValue.ErrorDetails = "(error) in CallStoredProc fetching return value from stored procedure: " + e.Message;
                            returnValue.SqlQuery = GetFullSQLQueryWithParams(pExecuteString, _command);
                            Logger.Log(returnValue.ErrorDetails, true, true);
                        }
                    }
                    else
                    {
                        pObjectIdReturn = dataReader[pObjectIdColumnName].ToString();
                    }
                    dataReader.Close();
                }
                catch (Exception e)
                {
                    returnValue.Successful = false;
                    returnValue.ErrorDetails = "(error) in CallStoredProc fetching return value from stored procedure: " + e.Message;
                    dataReader?.Close();
                }
                finally
                {
                    // Releases this method's own entry; the outer finally releases once more.
                    Monitor.Exit(_lockProcBuildObject);
                    _lockCountProc--;
                    Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
                }
            }
            catch
            {
            }
            finally
            {
                try
                {
                    // Second release: on the thread that ran StartNewCommand this ends the build
                    // hold. If this thread holds no entry, Monitor.Exit throws
                    // SynchronizationLockException, which is caught and logged here.
                    Monitor.Exit(_lockProcBuildObject);
                    _lockCountProc--;
                    Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    Logger.Log("(error) releasing _lockProcBuildObject in CallStoredProc:" + e, true, true);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Releases the procedure monitor pCount times and lowers the counter, for a caller that
        /// started a command but will not execute it. An Exit on a monitor this thread does not
        /// hold throws; the loop then stops, the counter reflects only the releases made, and the
        /// exception is written to the console.
        /// </summary>
        public void ClearProcMonitor(int pCount = 1)
        {
            Logger.Log("[debug] enter ClearProcMonitor, lock count=" + _lockCountProc, true, true, false, true);
            try
            {
                for (int i = 0; i < pCount; i++)
                {
                    Monitor.Exit(_lockProcBuildObject);
                    _lockCountProc--;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
        }

        /// <summary>
        /// Closes the built text like ExecuteProc but returns it instead of running it, and
        /// releases the StartNewCommand hold. An empty or unset text returns an empty string and
        /// leaves any hold in place.
        /// </summary>
        public string GetProcString()
        {
            Logger.Log("[debug] enter GetProcString", true, true, false, true);
            //remove trailing comma
            if (string.IsNullOrEmpty(_commandString))
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                return "";
            }
            // Each call strips one more character, so it must be called once per build; a second
            // call on the same text would cut into the last parameter.
            _commandString = _commandString.Remove(_commandString.Length - 1);
            _commandString += ")";
            //unlock built process

            try
            {
                Monitor.Exit(_lockProcBuildObject);
                _lockCountProc--;
                Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) releasing _lockProcBuildObject in GetProcString:" + e, true, true);
            }
            return _commandString;
        }
        /// <summary>
        /// Runs the procedure text with ExecuteNonQuery and reports only success or failure. Its
        /// locking mirrors CallStoredProc: one entry released in the inner finally and a second
        /// Exit in the outer finally that ends the StartNewCommand hold, or is caught and logged
        /// when this thread holds none.
        /// </summary>
        private DbFetchResult CallStoredProcNoRet(string pExecuteString)
        {
            Logger.Log("[debug] Entering CallStoredProcNoRet in ConnectionADONETDatabaseFunctions, pExecuteString=:" + pExecuteString, true, false, true, true);
            DbFetchResult returnValue = new DbFetchResult();
            returnValue.Successful = true;
            returnValue.ErrorDetails = "";

            try
            {
                if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
                {
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    if (!CycleDatabaseConnection())
                    {
                        returnValue.ErrorDetails = "ODBC connection to server is closed.";
                        returnValue.Successful = false;
                        Logger.Log("(error) IfxConnection is not open in CallSToredProc_NoRet");
                        return returnValue;
                    }
                }
                if (string.IsNullOrEmpty(pExecuteString))
                {
                    returnValue.ErrorDetails = "(error) invalid executeString value passed into CallSToredPRoc_NoRet";
                    returnValue.Successful = false;
                    return returnValue;
                }
                bool returnResult = Monitor.TryEnter(_lockProcBuildObject, LockWaitTimeMs);
                if (!returnResult)
                {
                    Logger.Log("(error) Could not get lock to db access in CallStoredProc");
                    returnValue.ErrorDetails = "Could not get lock for db access";
                    returnValue.Successful = false;
                    return returnValue;
                }
                _lockCountProc++;
                Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
                try
                {
                    _command.Parameters.Clear();
                    _command.Connection = _iFxConnection;
                    _command.CommandType = CommandType.Text;
                    _command.CommandText = pExecuteString;
                    try
                    {
                        // On failure the connection is cycled before returning; the return passes
                        // through both finally blocks, so both releases still run.
                        _command.ExecuteNonQuery();
                        Logger.Log("[debug] command execution complete", true, false, false, true);
                    }
                    catch (Exception e)
                    {
                        returnValue.ErrorDetails = "(error) StoredProc returned error on execute: " + e.Message;
                        returnValue.Successful = false;
                        returnValue.SqlQuery = GetFullSQLQueryWithParams(pExecuteString, _command);
                        CycleDatabaseConnection();
                        return returnValue;
                    }
                }
                catch
                {
                }
                finally
                {
                    Monitor.Exit(_lockProcBuildObject);
                    _lockCountProc--;
                    Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
                }
            }
            catch
            {
            }
            finally
            {
                try
                {
                    Monitor.Exit(_lockProcBuildObject);
                    _lockCountProc--;
                    Logger.Log("** Proc Monitor lock=" + _lockCountProc + " **", true, true, false, true);
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    Logger.Log("(error) releasing _lockProcBuildObject in CallSToredProcnoRet:" + e, true, true);
                }
            }
            return returnValue;
        }
        #endregion //execute stored procedure functions

        #region query functions
        /// <summary>
        /// Returns the first column of the first row as text, or pNoDataReturnString when there is
        /// no row or the query failed; an unopenable connection returns an empty string instead.
        /// Each entry in pParams is bound in order to a '?' as an NVarChar, and a NULL column
        /// yields an empty string through ToString.
        /// </summary>
        public string GetSingleValueFromQuery(string pQueryString, bool pSuppressErrorOnNoData = false, string pNoDataReturnString = "", params object[] pParams)
        {
            IfxDataReader reader = null;
            Logger.Log($"[debug] GetSingleValueFromQuery server=[{_serverName}] param pQueryString={pQueryString}", true, false, true, true);
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                if (!CycleDatabaseConnection())
                {
                    Logger.Log("(error) IfxConnection is not open in GetSingleValueFromQuery");
                    return "";
                }
            }
            // A fresh command per call leaves the shared _command and its parameters untouched,
            // and neither monitor is taken.
            using (var myCommand = _iFxConnection.CreateCommand())
            {
                myCommand.Parameters.Clear();
                myCommand.CommandType = CommandType.Text;
                myCommand.Connection = _iFxConnection;
                myCommand.CommandText = pQueryString;
                foreach (var param in pParams)
                {
                    myCommand.Parameters.Add(new IfxParameter("", IfxType.NVarChar) { Value = param });
                }

                // Execution errors are logged and trigger a reconnect but are not rethrown; reader
                // stays null and the no-data path below returns the fallback value.
                try
                {
                    reader = myCommand.ExecuteReader();
                }
                catch (InvalidOperationException ie)
                {
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    Logger.Log("(error) InvalidOperationException in GetSingleValueFromQuery on ConnectionADONETDatabaseFunctions:" + ie.Message, true, true);
                    CycleDatabaseConnection();
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    Logger.Log("(error) in GetSingleValueFromQuery on ConnectionADONETDatabaseFunctions:" + e.Message, true, true);
                    CycleDatabaseConnection();
                }
                string re;
                if (reader == null || !reader.HasRows || !reader.Read())
                {
                    if (!pSuppressErrorOnNoData)
                    {
                        if (Debugger.IsAttached) { Debugger.Break(); }
                        Logger.Log("(error) Query returned no rows in GetSingleValueFromQuery on ConnectionADONETDatabaseFunctions:" + pQueryString, true, true);
                    }
                    re = pNoDataReturnString;
                }
                else
                {
                    re = reader[0].ToString();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                return re;
            }
        }

        /// <summary>
        /// Returns every MailDatabase value in vw_MailboxStoreMap in reader order; a fetch error or
        /// an empty view gives an empty list with a logged error. The reader is closed on each path
        /// that has one.
        /// </summary>
        public List<string> GetMailstoresList()
        {
            var returnList = new List<string>();
            //get list of mailboxstores on the system
            IfxDataReader dataReader;
            var dbResult = FillDataReader("SELECT MailDatabase FROM vw_MailboxStoreMap", out dataReader);
            if (!dbResult.Successful)
            {
                Logger.Log("(error) fetching MailDatabse values from vw_MailboxStoreMap in GetMailstoresList on ConnectionADONETDatabaseFunctions:" + dbResult.ErrorDetails, true, true);
                if (dataReader != null)
                {
                    dataReader.Close();
                }
                return returnList;
            }
            // A successful FillDataReader result carries a non-null reader, because FillDataReader
            // turns a null reader into a failure, so Read here does not meet a null reader.
            if (!dataReader.Read())
            {
                Logger.Log("(error) No mailstores found in GetMailstoresList on ConnectionADONETDatabaseFunctions", true, true);
                dataReader.Close();
                return returnList;
            }
            do
            {
                returnList.Add(dataReader[0].ToString());
            } while (dataReader.Read());
            dataReader.Close();
            return returnList;
        }
        /// <summary>
        /// Returns the primary extension (IDIndex 0) of an object whatever its parent kind, by
        /// binding the same id to all four parent columns; an empty string means no row, an error
        /// or no lock.
        /// </summary>
        public string GetPrimaryDtmfAccessId(string pParentObjectId)
        {
            DataTable dataTable;
            var primaryDtmfAccessID = "";

            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                if (!CycleDatabaseConnection())
                {
                    Logger.Log("(error) IfxConnection is not open in GetPrimaryDTMFAccessID");
                    return "";
                }
            }
            // The monitor is taken here and again inside FillDataTableBlocking; both entries
            // belong to this thread, and this method exits once at the end for its own entry.
            bool returnValue = Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs);
            if (!returnValue)
            {
                Logger.Log("(error) Could not get lock to db access in GetPrimaryDtmfAccessId", true, true, false, false, true);
                return "";
            }
            _lockCountCommand++;

            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            var queryString = "SELECT DTMFAccessID FROM vw_DTMFAccessID WHERE (" +
                "Parent_ContactObjectID=? OR " +
                "Parent_DistributionListObjectID= ? OR " +
                "Parent_GlobalUserObjectID=? OR " +
                "Parent_HandlerObjectID= ?) AND IDIndex=0";
            var parentObjectId = pParentObjectId ?? "";

            // Four arguments because the query has four '?' markers bound in order; a null id has
            // already been replaced with an empty string.
            var dbResult = FillDataTableBlocking(queryString, out dataTable, false, parentObjectId, parentObjectId, parentObjectId, parentObjectId);
            if (!dbResult.Successful)
            {
                Logger.Log("(warning) error finding Primary DTMFAccessId using ParentObjectID=" + pParentObjectId + " in GetPRimaryDTMFAccessID on ConnectionADONETDatabaseFunctions:" + dbResult, true, true);
            }
            else
            {
                if (dataTable.Rows.Count > 0)
                {
                    primaryDtmfAccessID = dataTable.Rows[0][0].ToString();
                }
            }
            // Released only after FillDataTableBlocking has returned, so the counter goes back to
            // its value before this call.
            Monitor.Exit(_lockCommandObject);
            _lockCountCommand--;
            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            return primaryDtmfAccessID;
        }
        //!!! lock commandLock is fetched
        public string GetAliasOfObject(string pObjectId)
        {
            // Looks up the alias for a global user or contact id and returns the first row's
            // alias, or an empty string. Unlike GetPrimaryDtmfAccessId the id is passed on as
            // given, and FillDataTableBlocking binds a null as an NVarChar parameter with a null
            // value.
            var returnString = "";
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                if (!CycleDatabaseConnection())
                {
                    Logger.Log("(error) IfxConnection is not open in GetAliasOfObject");
                    return "";
                }
            }
            bool returnValue = Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs);
            if (!returnValue)
            {
                Logger.Log("(error) Could not get lock to db access in GetAliasOfObject", true, true, false, false, true);
                return "";
            }
            _lockCountCommand++;

            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            DataTable dataTable;
            var dbResult = FillDataTableBlocking("SELECT Alias from vw_Alias WHERE Object_GlobalUserObjectID=? or Object_ContactObjectId=?", out dataTable, false, pObjectId, pObjectId);
            if (!dbResult.Successful)
            {
                Logger.Log("(error) in GetAliasOfObject in ConnectionADONETDatabaseFunctions:" + dbResult, true, true);
                if (Debugger.IsAttached) { Debugger.Break(); }
            }
            else
            {
                if (dataTable.Rows.Count > 0)
                {
                    returnString = dataTable.Rows[0][0].ToString();
                }
            }

            Monitor.Exit(_lockCommandObject);
            _lockCountCommand--;
            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            return returnString;
        }

        /// <summary>
        /// Runs a scalar query under _lockCommandObject and parses its text as an int. Failures, an
        /// unparsable value and a failed lock all return 0, so 0 also stands for "could not count";
        /// the monitor is released in finally on every path after entry.
        /// </summary>
        public int GetCount(string pCountQueryString, params object[] pParams)
        {
            Logger.Log($"[debug] GetCount server=[{_serverName}] param pCountQueryString={pCountQueryString}", true, false, true, true);
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                if (!CycleDatabaseConnection())
                {
                    Logger.Log("(error) IfxConnection is not open in GetCount");
                    return 0;
                }
            }
            bool returnValue = Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs);
            if (!returnValue)
            {
                Logger.Log("(error) Could not get lock to db access in GetCount", true, true);
                return 0;
            }
            _lockCountCommand++;

            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            _command.Parameters.Clear();
            _command.CommandType = CommandType.Text;
            _command.Connection = _iFxConnection;
            _command.CommandText = pCountQueryString;
            foreach (var param in pParams)
            {
                _command.Parameters.Add(new IfxParameter("", IfxType.NVarChar) { Value = param });
            }
            int returnInt;
            try
            {
                var returnObj = _command.ExecuteScalar();
                // Parsing the text rather than casting accepts any numeric type whose text is an
                // integer; a value such as "3.0" fails TryParse, which leaves 0.
                if (!int.TryParse(returnObj.ToString(), out returnInt))
                {
                    Logger.Log("(warning) could not cast value to int in GetCount on ConnectionADODbDatabaseFunctions:" + returnObj, true, true);
                }
            }
            catch (InvalidCastException ie)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) casing value in GetCount on ConnectionOBECDatabaseFunctions:" + ie.Message, true, true);
                returnInt = 0;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) in GetCount on ConnectionOBECDatabaseFunctions:" + e.Message, true, true);
                CycleDatabaseConnection();
                returnInt = 0;
            }
            finally
            {
                Monitor.Exit(_lockCommandObject);
                _lockCountCommand--;
                Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            }
            return returnInt;
        }

        /// <summary>
        /// Runs a statement for its side effect through ExecuteReader, closes the reader at once
        /// and returns true if nothing was thrown. Errors are logged and the connection is cycled
        /// before false is returned; the monitor is released in finally.
        /// </summary>
        public bool ExecuteQuery(string pQueryString, params object[] pParams)
        {
            Logger.Log($"[debug] ExecuteQuery server=[{_serverName}] param pQueryString={pQueryString}", true, false, true, true);
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (!CycleDatabaseConnection())
                {
                    Logger.Log("(error) IfxConnection is not open in ExecuteQuery");
                    return false;
                }
            }
            var returnBool = Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs);
            if (!returnBool)
            {
                Logger.Log("(error) Could not get lock to db access in ExecuteQuery", true, true);
                return false;
            }
            _lockCountCommand++;

            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            _command.Parameters.Clear();
            _command.CommandType = CommandType.Text;
            _command.Connection = _iFxConnection;
            _command.CommandText = pQueryString;
            foreach (var param in pParams)
            {
                _command.Parameters.Add(new IfxParameter("", IfxType.NVarChar) { Value = param });
            }
            try
            {
                _command.ExecuteReader().Close();
                return true;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) in ExecuteQuery on ConnectionOBECDatabaseFunctions:" + e.Message, true, true);
                CycleDatabaseConnection();
                return false;
            }
            finally
            {
                Monitor.Exit(_lockCommandObject);
                _lockCountCommand--;
                Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            }
        }

        /// <summary>
        /// Returns the affected row count from ExecuteNonQuery, or 0 on any failure, so a failed
        /// statement and one that changed no rows give the same value.
        /// </summary>
        public int ExecuteNonQuery(string pQueryString, params object[] pParams)
        {
            Logger.Log($"[debug] ExecuteNonQuery server=[{_serverName}] param pQueryString={pQueryString}", true, false, true, true);
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                if (!CycleDatabaseConnection())
                {
                    Logger.Log("(error) IfxConnection is not open in GetCount");
                    return 0;
                }
            }
            var returnValue = Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs);
            if (!returnValue)
            {
                Logger.Log("(error) Could not get lock to db access in GetCount", true, true);
                return 0;
            }
            _lockCountCommand++;

            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            _command.Parameters.Clear();
            _command.CommandType = CommandType.Text;
            _command.Connection = _iFxConnection;
            _command.CommandText = pQueryString;
            foreach (var param in pParams)
            {
                _command.Parameters.Add(new IfxParameter("", IfxType.NVarChar) { Value = param });
            }
            int returnInt;
            try
            {
                returnInt = _command.ExecuteNonQuery();
            }
            catch (InvalidCastException ie)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) casing value in ExecuteNonQuery on ConnectionOBECDatabaseFunctions:" + ie.Message, true, true);
                returnInt = 0;
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) in ExecuteNonQuery on ConnectionOBECDatabaseFunctions:" + e.Message, true, true);
                CycleDatabaseConnection();
                returnInt = 0;
            }
            finally
            {
                Monitor.Exit(_lockCommandObject);
                _lockCountCommand--;
                Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            }
            return returnInt;
        }

        /// <summary>
        /// Finds a non-template user with a partition by alias, extension or both, comparing the
        /// alias lower-cased on both sides. pMatchCountReturn is 0, 1 or 2, where 2 means more than
        /// one row; the first row's id is still returned then. Only a single match returns true.
        /// With neither value set the query searches for an empty extension.
        /// </summary>
        public bool FindUserByAliasOrExtension(string pAlias, string pExtension, bool pRestrictSearchToLocalOnly,
            out int pMatchCountReturn, out string pObjectIdReturn, out string pMatchDescriptionReturn)
        {
            pMatchDescriptionReturn = "Error searching for matches";
            pObjectIdReturn = "";
            pMatchCountReturn = 0;
            string queryString;
            var queryParams = new List<object>();
            // Both values narrow the search together; an alias alone ignores the extension;
            // otherwise only the extension is used.
            if (!string.IsNullOrEmpty(pAlias) && !string.IsNullOrEmpty(pExtension))
            {
                queryString = "SELECT ObjectID FROM vw_GlobalUser WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0 AND fn_tolower(Alias)::varchar(64) = ?"
                    + " AND DTMFAccessID=?";
                queryParams.Add(pAlias.ToLower());
                queryParams.Add(pExtension);
            }
            else if (!string.IsNullOrEmpty(pAlias))
            {
                queryString = "SELECT ObjectID FROM vw_GlobalUser WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0 AND fn_tolower(Alias)::varchar(64) = ?";
                queryParams.Add(pAlias.ToLower());
            }
            else
            {
                queryString = "SELECT ObjectID FROM vw_GlobalUser WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0 AND DTMFAccessID=?";
                queryParams.Add(pExtension ?? "");
            }
            if (pRestrictSearchToLocalOnly)
            {
                queryString += " AND LocationObjectID=?";
                queryParams.Add(PrimaryLocationObjectId ?? "");
            }
            DataTable dataRows;
            var dbResult = FillDataTableBlocking(queryString, out dataRows, false, queryParams.ToArray());
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) in fetching users FindUserByAliasOrExtension in ConnectionADONETDatabaseFunctions with query=" + queryString + "\nError=" + dbResult.ErrorDetails, true, true);
                return false;
            }
            if (dataRows == null || dataRows.Rows.Count == 0)
            {
                pMatchDescriptionReturn = "No matches found";
                return false;
            }
            pObjectIdReturn = dataRows.Rows[0][0].ToString();
            if (dataRows.Rows.Count > 1)
            {
                pMatchCountReturn = 2;
                pMatchDescriptionReturn = "Multiple users match alias and extension";
                return false;
            }
            pMatchCountReturn = 1;
            return true;
        }

        /// <summary>
        /// Same search pattern over call handlers, leaving out templates and rows with IsPrimary
        /// set, and with no location filter. On a single match the description is cleared to an
        /// empty string.
        /// </summary>
        public bool FindHandlerByNameOrExtension(string pDisplayName, string pExtension,
            out int pMatchCountReturn, out string pObjectIdReturn, out string pMatchDescriptionReturn)
        {
            pMatchDescriptionReturn = "Error searching for matches";
            pObjectIdReturn = "";
            pMatchCountReturn = 0;
            string queryString;
            var queryParams = new List<object>();
            if (!string.IsNullOrEmpty(pDisplayName) && !string.IsNullOrEmpty(pExtension))
            {
                queryString =
                    "SELECT ObjectID FROM vw_CallHandler WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0 and IsPrimary = 0"
                    + " AND fn_tolower(DisplayName)::varchar(64) = ? AND DTMFAccessID=?";
                queryParams.Add(pDisplayName.ToLower());
                queryParams.Add(pExtension);
            }
            else if (!string.IsNullOrEmpty(pDisplayName))
            {
                queryString =
                    "SELECT ObjectID FROM vw_CallHandler WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0 and IsPrimary = 0 AND"
                    + " fn_tolower(DisplayName)::varchar(64) = ?";
                queryParams.Add(pDisplayName.ToLower());
            }
            else
            {
                queryString =
                    "SELECT ObjectID FROM vw_CallHandler WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0 and IsPrimary = 0 AND " +
                    " DTMFAccessID=?";
                queryParams.Add(pExtension ?? "");
            }
            DataTable dataRows;
            var dbResult = FillDataTableBlocking(queryString, out dataRows, false, queryParams.ToArray());
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) in fetching handlers in FindHandlerByNameOrExtension in ConnectionADONETDatabaseFunctions with query=" + queryString + "\nError=" + dbResult.ErrorDetails, true, true);
                return false;
            }
            if (dataRows == null || dataRows.Rows.Count == 0)
            {
                pMatchDescriptionReturn = "No matches found";
                return false;
            }
            // pMatchCountReturn goes from 0 to 1 here and is overwritten with 2 below when more
            // rows follow.
            pObjectIdReturn = dataRows.Rows[0][0].ToString();
            pMatchDescriptionReturn = "";
            pMatchCountReturn++;
            if (dataRows.Rows.Count > 1)
            {
                pMatchDescriptionReturn = "Multiple handlers match name and extension";
                pMatchCountReturn = 2;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Interview handler version: only a non-null partition is required, with no template,
        /// primary or location filter.
        /// </summary>
        public bool FindInterviewHandlerByNameOrExtension(string pDisplayName, string pExtension,
            out int pMatchCountReturn, out string pObjectIdReturn, out string pMatchDescriptionReturn)
        {
            pMatchDescriptionReturn = "Error searching for matches";
            pObjectIdReturn = "";
            pMatchCountReturn = 0;
            string queryString;
            var queryParams = new List<object>();
            if (!string.IsNullOrEmpty(pDisplayName) && !string.IsNullOrEmpty(pExtension))
            {
                queryString =
                    "SELECT ObjectID FROM vw_InterviewHandler WHERE PartitionObjectID IS NOT NULL"
                    + " AND fn_tolower(DisplayName)::varchar(64) = ? AND DTMFAccessID=?";
                queryParams.Add(pDisplayName.ToLower());
                queryParams.Add(pExtension);
            }
            else if (!string.IsNullOrEmpty(pDisplayName))
            {
                queryString =
                    "SELECT ObjectID FROM vw_InterviewHandler WHERE PartitionObjectID IS NOT NULL AND"
                    + " fn_tolower(DisplayName)::varchar(64) = ?";
                queryParams.Add(pDisplayName.ToLower());
            }
            else
            {
                queryString =
                    "SELECT ObjectID FROM vw_InterviewHandler WHERE PartitionObjectID IS NOT NULL AND " +
                    " DTMFAccessID=?";
                queryParams.Add(pExtension ?? "");
            }
            DataTable dataRows;
            var dbResult = FillDataTableBlocking(queryString, out dataRows, false, queryParams.ToArray());
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) in fetching handlers in FindInterviewHandlerByNameOrExtension in ConnectionADONETDatabaseFunctions with query=" + queryString + "\nError=" + dbResult.ErrorDetails, true, true);
                return false;
            }
            if (dataRows == null || dataRows.Rows.Count == 0)
            {
                pMatchDescriptionReturn = "No matches found";
                return false;
            }
            pObjectIdReturn = dataRows.Rows[0][0].ToString();
            pMatchDescriptionReturn = "";
            pMatchCountReturn++;
            if (dataRows.Rows.Count > 1)
            {
                pMatchDescriptionReturn = "Multiple interview handlers match name and extension";
                pMatchCountReturn = 2;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Name lookup handler version over vw_DirectoryHandler, with the same branches and return
        /// rules as the interview handler search.
        /// </summary>
        public bool FindNameLookupHandlerByNameOrExtension(string pDisplayName, string pExtension,
            out int pMatchCountReturn, out string pObjectIdReturn, out string pMatchDescriptionReturn)
        {
            pMatchDescriptionReturn = "Error searching for matches";
            pObjectIdReturn = "";
            pMatchCountReturn = 0;
            string queryString;
            var queryParams = new List<object>();
            if (!string.IsNullOrEmpty(pDisplayName) && !string.IsNullOrEmpty(pExtension))
            {
                queryString =
                    "SELECT ObjectID FROM vw_DirectoryHandler WHERE PartitionObjectID IS NOT NULL AND "
                    + "fn_tolower(DisplayName)::varchar(64) = ? AND DTMFAccessID=?";
                queryParams.Add(pDisplayName.ToLower());
                queryParams.Add(pExtension);
            }
            else if (!string.IsNullOrEmpty(pDisplayName))
            {
                queryString =
                    "SELECT ObjectID FROM vw_DirectoryHandler WHERE PartitionObjectID IS NOT NULL AND fn_tolower(DisplayName)::varchar(64) = ?";
                queryParams.Add(pDisplayName.ToLower());
            }
            else
            {
                queryString =
                    "SELECT ObjectID FROM vw_DirectoryHandler WHERE PartitionObjectID IS NOT NULL AND " +
                    " DTMFAccessID=?";
                queryParams.Add(pExtension ?? "");
            }
            DataTable dataRows;
            var dbResult = FillDataTableBlocking(queryString, out dataRows, false, queryParams.ToArray());
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) in fetching handlers in FindNameLookupHandlerByNameOrExtension in ConnectionADONETDatabaseFunctions with query=" + queryString + "\nError=" + dbResult.ErrorDetails, true, true);
                return false;
            }
            if (dataRows == null || dataRows.Rows.Count == 0)
            {
                pMatchDescriptionReturn = "No matches found";
                return false;
            }
            pObjectIdReturn = dataRows.Rows[0][0].ToString();
            pMatchDescriptionReturn = "";
            pMatchCountReturn++;
            if (dataRows.Rows.Count > 1)
            {
                pMatchDescriptionReturn = "Multiple name lookup handlers match name and extension";
                pMatchCountReturn = 2;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses among seven query shapes by which of alias, name and extension are non-empty,
        /// always using every supplied value: all three, then alias+name, alias+extension,
        /// name+extension, then alias, name, and finally extension alone, which is empty when
        /// nothing was given. A single match puts the list's alias into the description.
        /// </summary>
        public bool FindDistributionListByAliasNameOrExtension(string pAlias, string pName, string pExtension,
           out int pMatchCountReturn, out string pObjectIdReturn, out string pMatchDescriptionReturn, bool pSearchLocalPartitionOnly = false)
        {
            pMatchDescriptionReturn = "Error searching for matches";
            pObjectIdReturn = "";
            pMatchCountReturn = 0;
            string queryString;
            var queryParams = new List<object>();
            if (!string.IsNullOrEmpty(pAlias) && !string.IsNullOrEmpty(pExtension) && !string.IsNullOrEmpty(pName))
            {
                queryString =
                    "SELECT ObjectID,Alias FROM vw_DistributionList WHERE PartitionObjectID IS NOT NULL AND "
                    + "fn_tolower(Alias)::varchar(64) = ? AND fn_tolower(DisplayName)::varchar(64) = ? AND DTMFAccessID=?";
                queryParams.Add(pAlias.ToLower());
                queryParams.Add(pName.ToLower());
                queryParams.Add(pExtension);
            }
            else if (!string.IsNullOrEmpty(pAlias) && !string.IsNullOrEmpty(pName))
            {
                queryString =
                    "SELECT ObjectID,Alias FROM vw_DistributionList WHERE PartitionObjectID IS NOT NULL AND "
                    + "fn_tolower(Alias)::varchar(64) = ? AND fn_tolower(DisplayName)::varchar(64) = ?";
                queryParams.Add(pAlias.ToLower());
                queryParams.Add(pName.ToLower());
            }
            else if (!string.IsNullOrEmpty(pAlias) && !string.IsNullOrEmpty(pExtension))
            {
                queryString =
                    "SELECT ObjectID,Alias FROM vw_DistributionList WHERE PartitionObjectID IS NOT NULL AND "
                    + "fn_tolower(Alias)::varchar(64) = ? AND DTMFAccessID=?";
                queryParams.Add(pAlias.ToLower());
                queryParams.Add(pExtension);
            }
            else if (!string.IsNullOrEmpty(pExtension) && !string.IsNullOrEmpty(pName))
            {
                queryString =
                    "SELECT ObjectID,Alias FROM vw_DistributionList WHERE PartitionObjectID IS NOT NULL AND "
                    + "fn_tolower(DisplayName)::varchar(64) = ? AND DTMFAccessID=?";
                queryParams.Add(pName.ToLower());
                queryParams.Add(pExtension);
            }
            else if (!string.IsNullOrEmpty(pAlias))
            {
                queryString =
                    "SELECT ObjectID,Alias FROM vw_DistributionList WHERE PartitionObjectID IS NOT NULL AND "
                    + "fn_tolower(Alias)::varchar(64) = ?";
                queryParams.Add(pAlias.ToLower());
            }
            else if (!string.IsNullOrEmpty(pName))
            {
                queryString =
                    "SELECT ObjectID,Alias FROM vw_DistributionList WHERE PartitionObjectID IS NOT NULL AND fn_tolower(DisplayName)::varchar(64) = ?";
                queryParams.Add(pName.ToLower());
            }
            else
            {
                queryString =
                    "SELECT ObjectID,Alias FROM vw_DistributionList WHERE PartitionObjectID IS NOT NULL AND " +
                    " DTMFAccessID=?";
                queryParams.Add(pExtension ?? "");
            }
            // The location filter is appended last so its '?' follows all the others, matching the
            // order of queryParams.
            if (pSearchLocalPartitionOnly)
            {
                queryString += " AND LocationObjectId=?";
                queryParams.Add(PrimaryLocationObjectId ?? "");
            }
            DataTable dataRows;
            var dbResult = FillDataTableBlocking(queryString, out dataRows, false, queryParams.ToArray());
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log("(error) in fetching data in FindDistributionListByAliasOrExtension in ConnectionADONETDatabaseFunctions with query=" + queryString + "\nError=" + dbResult.ErrorDetails, true, true);
                return false;
            }
            if (dataRows == null || dataRows.Rows.Count == 0)
            {
                pMatchDescriptionReturn = "No matches found";
                return false;
            }
            // Columns are read by name because this query selects both ObjectID and Alias.
            pObjectIdReturn = dataRows.Rows[0]["ObjectID"].ToString();
            pMatchDescriptionReturn = "Distribution List with alias=" + dataRows.Rows[0]["Alias"];
            pMatchCountReturn++;
            if (dataRows.Rows.Count > 1)
            {
                pMatchDescriptionReturn = "Multiple lists match name and extension";
                pMatchCountReturn = 2;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Like FindUserByAliasOrExtension but reads several columns from vw_Subscriber. The
        /// outputs are filled from the first row even when more than one row matches; false with
        /// pMatchCountReturn 2 marks the result as ambiguous, and false with 0 means no row or an
        /// error.
        /// </summary>
        public bool FetchUserInfoByAliasOrExtension(string pAlias, string pExtension, bool pRestrictSearchToLocalOnly,
            out int pMatchCountReturn, out string pObjectId, out string pPrimaryCallHandler, out string pAliasReturn,
            out string pExtensionReturn, out string pFirstName,
            out string pLastName, out string pDisplayName, out string pLocationObjectId)
        {
            pObjectId = "";
            pPrimaryCallHandler = "";
            pAliasReturn = "";
            pExtensionReturn = "";
            pFirstName = "";
            pLastName = "";
            pDisplayName = "";
            pLocationObjectId = "";
            pMatchCountReturn = 0;
            string queryString;
            var queryParams = new List<object>();
            if (!string.IsNullOrEmpty(pAlias) && !string.IsNullOrEmpty(pExtension))
            {
                // string.Format joins the select list and the base WHERE clause; the resulting
                // text tests IsTemplate=0 twice, which does not change the rows returned.
                queryString = string.Format("{0} {1} AND IsTemplate=0 AND fn_tolower(Alias)::varchar(64)=? AND DTMFAccessID=?",
                    "SELECT ObjectID, CallHandlerObjectId, Alias, FirstName, LastName, DisplayName, DTMFAccessID, LocationObjectId FROM vw_Subscriber",
                    "WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0");
                queryParams.Add(pAlias.ToLower());
                queryParams.Add(pExtension);
            }
            else if (!string.IsNullOrEmpty(pAlias))
            {
                queryString = string.Format("{0} {1} AND IsTemplate=0 AND fn_tolower(Alias)::varchar(64) =?",
                    "SELECT ObjectID, CallHandlerObjectId, Alias, FirstName, LastName, DisplayName, DTMFAccessID, LocationObjectId FROM vw_Subscriber",
                    "WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0");
                queryParams.Add(pAlias.ToLower());
            }
            else
            {
                queryString = string.Format("{0} {1} AND IsTemplate=0 AND DTMFAccessID=?",
                    "SELECT ObjectID, CallHandlerObjectId, Alias, FirstName, LastName, DisplayName, DTMFAccessID, LocationObjectId FROM vw_Subscriber",
                    "WHERE PartitionObjectID IS NOT NULL AND IsTemplate= 0");
                queryParams.Add(pExtension ?? "");
            }
            if (pRestrictSearchToLocalOnly)
            {
                queryString += " AND LocationObjectID=?";
                queryParams.Add(PrimaryLocationObjectId ?? "");
            }
            DataTable dataRows;
            var dbResult = FillDataTableBlocking(queryString, out dataRows, false, queryParams.ToArray());
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                Logger.Log(
                    "(error) in fetching users FetchUserInfoByAliasOrExtension in ConnectionADONETDatabaseFunctions with query=" + queryString +
                    "\nError=" + dbResult.ErrorDetails, true, true);
                return false;
            }
            if (dataRows == null || dataRows.Rows.Count == 0)
            {
                return false;
            }
            // Columns are read by name from a DataTable, whose lookups ignore letter case by
            // default, so "ObjectId" finds the selected ObjectID column.
            pObjectId = dataRows.Rows[0]["ObjectId"].ToString();
            pPrimaryCallHandler = dataRows.Rows[0]["CallHandlerObjectId"].ToString();
            pLocationObjectId = dataRows.Rows[0]["LocationObjectId"].ToString();
            pAliasReturn = dataRows.Rows[0]["Alias"].ToString();
            pExtensionReturn = dataRows.Rows[0]["DTMFAccessId"].ToString();
            pFirstName = dataRows.Rows[0]["FirstName"].ToString();
            pLastName = dataRows.Rows[0]["LastName"].ToString();
            pDisplayName = dataRows.Rows[0]["DisplayName"].ToString();

            if (dataRows.Rows.Count > 1)
            {
                pMatchCountReturn = 2;
                return false;
            }
            pMatchCountReturn = 1;
            return true;
        }

        #endregion //query functions
        #region fetch and manipulate data functions

        /// <summary>
        /// Executes a query on the shared command and returns an open reader. Arguments that are
        /// already IfxParameter objects are added as they are; anything else is wrapped as an
        /// NVarChar value. The command monitor is released before returning while the reader is
        /// still open, so the caller reads and closes it outside the lock.
        /// </summary>
        public DbFetchResult FillDataReader(string pQueryString, out IfxDataReader pDataReader, bool pFailIfNoData = false,
            params object[] pParams)
        {
            DbFetchResult returnValue = new DbFetchResult();
            returnValue.Successful = true;
            returnValue.ErrorDetails = "";
            returnValue.SqlQuery = "";
            Logger.Log($"[debug] FillDataReader server=[{_serverName}] param pQueryString={pQueryString}", true, false, true, true);
            pDataReader = null;
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                if (!CycleDatabaseConnection())
                {
                    returnValue.Successful = false;
                    returnValue.ErrorDetails = "ODBC Connection to server is closed.";
                    Logger.Log("(error) IfxConnection is not open in FillDataReader");
                    return returnValue;
                }
            }
            bool returnResult = Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs);
            if (!returnResult)
            {
                Logger.Log("(error) Could not get lock for DB access in FillDataReader");
                returnValue.ErrorDetails = "Timed out waiting for DB lock to free";
                returnValue.Successful = false;
                return returnValue;
            }
            _lockCountCommand++;
            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            try
            {
                _command.Parameters.Clear();
                _command.CommandType = CommandType.Text;
                _command.Connection = _iFxConnection;
                _command.CommandText = pQueryString;
                foreach (var param in pParams)
                {
                    if (param is IfxParameter)
                    {
                        _command.Parameters.Add(param);
                    }
                    else
                    {
                        _command.Parameters.Add(new IfxParameter("", IfxType.NVarChar) { Value = param });
                    }
                }
                try
                {
                    pDataReader = _command.ExecuteReader();
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    returnValue.Successful = false;
                    returnValue.ErrorDetails = e.ToString();
                    returnValue.SqlQuery = GetFullSQLQueryWithParams(pQueryString, _command);
                    Logger.Log("(error) in FillDataReader on ConnectionOBECDatabaseFunctions:" + e.Message, true, true);
                    CycleDatabaseConnection();
                    return returnValue;
                }
                if (pDataReader == null)
                {
                    returnValue.Successful = false;
                    returnValue.ErrorDetails = "Query returned NULL result set";
                    returnValue.SqlQuery = GetFullSQLQueryWithParams(pQueryString, _command);
                    Logger.Log("(warning) empty data reader created in FillDataReader on ConnectionOBECDatabaseFunctions for query=" + pQueryString, true, true);
                    return returnValue;
                }
                // Advancing here consumes the first row, so callers that pass true must use the
                // current row before calling Read, while callers that pass false start before the
                // first row.
                if (pFailIfNoData)
                {
                    if (!pDataReader.Read())
                    {
                        returnValue.Successful = false;
                        returnValue.ErrorDetails = "No data returned on a query that required results";
                        returnValue.SqlQuery = GetFullSQLQueryWithParams(pQueryString, _command);
                    }
                }
            }
            catch (Exception e)
            {
                returnValue.Successful = false;
                returnValue.ErrorDetails = e.Message;
                Logger.Log("(error) in FillDataReader on ConnectionOBECDatabaseFunctions:" + e.Message, true, true);
                CycleDatabaseConnection();
            }
            finally
            {
                Monitor.Exit(_lockCommandObject);
                _lockCountCommand--;
                Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
            }
            return returnValue;
        }
        /// <summary>
        /// Fills a new DataSet through an adapter on its own command and takes no monitor. pDataSet
        /// is always a set, empty on failure. With pFailIfNoData, no table or an empty first table
        /// turns the result into a failure, which GetActionDescription relies on before reading
        /// Rows[0].
        /// </summary>
        public DbFetchResult FillDataSetBlocking(string pQueryString, out DataSet pDataSet, bool pFailIfNoData = false, params object[] pParams)
        {
            DbFetchResult returnValue = new DbFetchResult();
            returnValue.Successful = true;
            returnValue.ErrorDetails = "";
            returnValue.SqlQuery = "";
            pDataSet = new DataSet();
            Logger.Log($"[debug] FillDataSetBlocking server=[{_serverName}] param pQueryString={pQueryString}", true, false, true, true);
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                if (!CycleDatabaseConnection())
                {
                    returnValue.ErrorDetails = "ODBC Connection to server is closed.";
                    returnValue.Successful = false;
                    Logger.Log("(error) IfxConnection is not open in FillDataSetBlocking");
                    return returnValue;
                }
            }
            pDataSet.Clear();
            using (var comm = new IfxCommand(pQueryString, _iFxConnection))
            {
                foreach (var param in pParams)
                {
                    // Every argument is bound as an NVarChar carrying its original value object.
                    comm.Parameters.Add(new IfxParameter("", IfxType.NVarChar) { Value = param });
                }
                using (var da = new IfxDataAdapter(comm))
                {
                    try
                    {
                        da.Fill(pDataSet);
                    }
                    catch (Exception e)
                    {
                        returnValue.ErrorDetails = e.Message;
                        returnValue.Successful = false;
                        returnValue.SqlQuery = GetFullSQLQueryWithParams(pQueryString, comm);
                        Logger.Log("(error) in FillDataSetBlocking on ConnectionOBECDatabaseFunctions:" + e.Message, true, true);
                        CycleDatabaseConnection();
                        return returnValue;
                    }
                }
            }
            if (pFailIfNoData)
            {
                if (pDataSet.Tables.Count == 0 || pDataSet.Tables[0].Rows.Count == 0)
                {
                    returnValue.ErrorDetails = "No data returned on a query that required data to be returned";
                    returnValue.Successful = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Fills a new DataTable under _lockCommandObject using its own command. The monitor is
        /// released in the finally around Fill, before the no-data check; pDataTable is a new table
        /// from the start, so callers can read Rows.Count after any failure.
        /// </summary>
        public DbFetchResult FillDataTableBlocking(string pQueryString, out DataTable pDataTable, bool pFailIfNoData = false, params object[] pParams)
        {
            DbFetchResult returnValue = new DbFetchResult();
            returnValue.Successful = true;
            pDataTable = new DataTable();
            Logger.Log($"[debug] FillDataTableBlocking server=[{_serverName}] param pQueryString={pQueryString}", true, false, true, true);
            if (_iFxConnection == null || _iFxConnection.State != ConnectionState.Open)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                if (!CycleDatabaseConnection())
                {
                    returnValue.ErrorDetails = "database Connection to server is closed.";
                    returnValue.Successful = false;
                    Logger.Log("(error) IfxConnection is not open in FillDataTableBlocking");
                    return returnValue;
                }
            }
            bool returnResult = Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs);
            if (!returnResult)
            {
                Logger.Log("(error) Could not get lock for database access in FillDataTableBlocking");
                returnValue.ErrorDetails = "Timed out waiting for DB lock to free";
                returnValue.Successful = false;
                return returnValue;
            }
            _lockCountCommand++;
            Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);

            using (IfxCommand comm = new IfxCommand(pQueryString, _iFxConnection))
            {
                foreach (var param in pParams)
                {
                    var tmpParam = new IfxParameter();
                    // Strings and nulls are bound as NVarChar values; other types are added as
                    // their ToString text, so an int 7 is bound as "7".
                    if (param == null || param.GetType() == typeof(string))
                    {
                        tmpParam.IfxType = IfxType.NVarChar;
                        tmpParam.Value = param;
                        comm.Parameters.Add(tmpParam);
                    }
                    else
                    {
                        comm.Parameters.Add("", param.ToString());

                    }
                }
                using (var da = new IfxDataAdapter(comm))
                {
                    try
                    {
                        da.Fill(pDataTable);
                    }
                    catch (Exception e)
                    {
                        returnValue.ErrorDetails = e.Message;
                        returnValue.Successful = false;
                        returnValue.SqlQuery = GetFullSQLQueryWithParams(pQueryString, comm);
                        Logger.Log("(error) in FillDataSetBlocking on ConnectionOBECDatabaseFunctions:" + e.Message, true, true);
                        CycleDatabaseConnection();
                        return returnValue;
                    }
                    finally
                    {
                        Monitor.Exit(_lockCommandObject);
                        _lockCountCommand--;
                        Logger.Log("** Command Monitor lock=" + _lockCountCommand + " **", true, true, false, true);
                    }
                }
            }
            if (pFailIfNoData && pDataTable.Rows.Count == 0)
            {
                returnValue.ErrorDetails = "No data returned on a query that required data to be returned";
                returnValue.Successful = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Runs a blocking table fetch on a thread-pool task while the splash screen is shown
        /// modally; the worker's CloseSplash ends ShowDialog. A cancel while the task runs only
        /// signals the token, which the worker body does not check, so the query keeps going and
        /// the method returns what the shared fields hold at that moment.
        /// </summary>
        public DbFetchResult FillTableBackground(string pQueryString, out DataTable pDataTable)
        {
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                // FillDataTableBlocking writes its out parameter straight into this field, so it
                // becomes a new empty table as soon as the worker starts filling.
                _backgroundDataTable = null;
                _backgroundTask = Task.Factory.StartNew(() =>
                {
                    _backgroundReturnValue = FillDataTableBlocking(pQueryString, out _backgroundDataTable);
                    CloseSplash();
                }, tokenSource.Token);
                // ShowDialog blocks this thread until CloseSplash closes the form or the dialog is
                // dismissed; only a Cancel result leads to cancelling the token.
                if (_splashScreen.ShowDialog(InvokingForm) == DialogResult.Cancel)
                {
                    // Cancelling is attempted only while the task is Running; a task that has
                    // already ended or not yet started is left alone.
                    if (_backgroundTask.Status == TaskStatus.Running)
                    {
                        try
                        {
                            tokenSource.Cancel();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Read after the dialog closes; if the worker has not finished, these are whatever the
            // shared fields hold at that point.
            pDataTable = _backgroundDataTable;
            return _backgroundReturnValue;
        }

        /// <summary>
        /// Background variant of FillDataSetSortedColumnNamesBlocking with no row limit. Returns
        /// false when the user cancels while the worker is still running, otherwise the worker's
        /// Successful flag, with the filled set in pDataSet.
        /// </summary>
        public bool FillDataSetSortedColumnNamesBackground(string pTableName, string pTableId, out DataSet pDataSet)
        {
            pDataSet = new DataSet();
            _backgroundDataSet?.Clear();
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                _backgroundTask = Task.Factory.StartNew(() =>
                {
                    _backgroundReturnValue = FillDataSetSortedColumnNamesBlocking(pTableName, pTableId, out _backgroundDataSet,
                        false);
                    CloseSplash();
                }, tokenSource.Token);
                // An owner that is disposed or disposing is cleared, so ShowDialog below is given
                // no owner instead.
                if ((InvokingForm != null) && (InvokingForm.IsDisposed | InvokingForm.Disposing))
                {
                    InvokingForm = null;
                }
                if (_splashScreen.ShowDialog(InvokingForm) == DialogResult.Cancel)
                {
                    if (_backgroundTask.Status == TaskStatus.Running)
                    {
                        try
                        {
                            tokenSource.Cancel();
                        }
                        catch
                        {
                        }
                        return false;
                    }
                }
            }
            pDataSet = _backgroundDataSet;
            return _backgroundReturnValue.Successful;
        }

        /// <summary>
        /// Builds and runs a SELECT over every column of a table, named from SysColumns for the
        /// given TabID, with objectid first and the rest alphabetical. Example: columns alias,
        /// objectid and zname come back sorted, the loop yields "objectid, alias, zname, ", the
        /// last two characters are cut, and the query becomes "SELECT objectid, alias, zname FROM
        /// t", or "SELECT FIRST 100 ..." when limited.
        /// </summary>
        public DbFetchResult FillDataSetSortedColumnNamesBlocking(string pTableName, string pTableId, out DataSet pDataSet,
            bool pLimitTo100Rows)
        {
            DbFetchResult returnValue = new DbFetchResult();
            pDataSet = null;
            returnValue.Successful = true;
            DataSet dataSet;
            var dbResult = FillDataSetBlocking("SELECT ColName from SysColumns WHERE TabID=? ORDER BY ColName", out dataSet, false, pTableId);
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                returnValue.Successful = false;
                returnValue.ErrorDetails = dbResult.ErrorDetails;
                returnValue.SqlQuery = dbResult.SqlQuery;
                Logger.Log(
                    "(error) fetching column names for table:" + pTableName + " in FillDataSetSortedColumnNamesBlocking on ConnectionADONETDatabaseFunctions:" + returnValue.ErrorDetails, true, true, false, false, true);
                return returnValue;
            }
            string colString = "";
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                // Moving objectid to the front keeps the id in the first column wherever its name
                // falls alphabetically.
                if (string.Compare("objectid", row[0].ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    colString = "objectid, " + colString;
                }
                else
                {
                    colString += row[0] + ", ";
                }
            }
            // With no column rows colString stays empty, and the failure is returned before
            // Substring could be given a negative length.
            if (colString.Length < 2)
            {
                returnValue.Successful = false;
                returnValue.ErrorDetails = "invalid empty query constructed in FillDataSetSortedColumnNamesBlocking for table =" + pTableName;
                Logger.Log("(warning) " + returnValue.ErrorDetails, true, true);
                return returnValue;
            }
            colString = colString.Substring(0, colString.Length - 2);
            if (pLimitTo100Rows)
            {
                colString = "SELECT FIRST 100 " + colString + " FROM " + pTableName;
            }
            else
            {
                colString = "SELECT " + colString + " FROM " + pTableName;
            }
            // The built query runs without parameters, with pTableName placed in the text as
            // given.
            dbResult = FillDataSetBlocking(colString, out pDataSet);
            if (!dbResult.Successful)
            {
                if (Debugger.IsAttached) { Debugger.Break(); }
                returnValue.Successful = false;
                returnValue.ErrorDetails = dbResult.ErrorDetails;
                returnValue.SqlQuery = dbResult.SqlQuery;
                Logger.Log("(error) fetching table data for: " + pTableName + " in FillDataSetSortedColumnNamesBlocking: " + dbResult.ErrorDetails, true, true);
            }
            return returnValue;
        }

        /// <summary>
        /// Background version of FillDataSetBlocking with the same splash and cancel handling as
        /// FillTableBackground; on cancel the returned set and result are whatever the worker has
        /// written so far.
        /// </summary>
        public DbFetchResult FillDataSetBackground(string pQueryString, out DataSet pDataSet)
        {
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                _backgroundDataSet = null;
                _backgroundTask = Task.Factory.StartNew(() =>
                {
                    _backgroundReturnValue = FillDataSetBlocking(pQueryString, out _backgroundDataSet, false);
                    CloseSplash();
                }, tokenSource.Token);
                if (_splashScreen.ShowDialog(InvokingForm) == DialogResult.Cancel)
                {
                    if (_backgroundTask.Status == TaskStatus.Running)
                    {
                        try
                        {
                            tokenSource.Cancel();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            pDataSet = _backgroundDataSet;
            return _backgroundReturnValue;
        }

        /// <summary>
        /// Reports whether the extension is already used in the partition, with a description of
        /// the owning object from the first row. An empty extension returns false without a query,
        /// as does a fetch error. Contact is checked before distribution list, then each later
        /// non-empty parent column overrides the choice, so precedence from highest is subscriber,
        /// location, handler, global user, contact, distribution list.
        /// </summary>
        public bool ExtensionExists(string pDtmfAccessId, string pPartitionObjectId, out string pMatchDescription)
        {
            pMatchDescription = "";
            if (string.IsNullOrEmpty(pDtmfAccessId))
            {
                return false; //regular error checking will take care of missing extensions
            }
            DataTable dataRows;
            var dbResult = FillDataTableBlocking("SELECT * from vw_DtmfaccessId WHERE DTMFAccessId=? AND PartitionObjectId=?",
                out dataRows, false, pDtmfAccessId, pPartitionObjectId);
            if (!dbResult.Successful)
            {
                Logger.Log("(error) fetching data in CheckForExtensionConflict on ConnectionADONETDatabaseFunctions:" + dbResult, true, true);
                return false;
            }
            if (dataRows.Rows.Count == 0)
            {
                return false;
            }
            // Defaults to User with an empty id, which stands when every parent column is empty;
            // GetObjectDescription then queries vw_GlobalUser for an empty id.
            var objectType = ObjectsTypesWithExtensions.User;
            var objectId = "";
            if (dataRows.Rows[0]["parent_contactObjectId"].ToString().Length > 0)
            {
                objectType = ObjectsTypesWithExtensions.Contact;
                objectId = dataRows.Rows[0]["parent_contactObjectId"].ToString();
            } 
            else if (dataRows.Rows[0]["parent_distributionListObjectId"].ToString().Length > 0)
            {
                objectType = ObjectsTypesWithExtensions.PublicDistributionList;
                objectId = dataRows.Rows[0]["parent_distributionListObjectId"].ToString();
            }
            if (dataRows.Rows[0]["parent_GlobalUserObjectId"].ToString().Length > 0)
            {
                objectType = ObjectsTypesWithExtensions.User;
                objectId = dataRows.Rows[0]["parent_GlobalUserObjectId"].ToString();
            }
            if (dataRows.Rows[0]["parent_HandlerObjectId"].ToString().Length > 0)
            {
                objectType = ObjectsTypesWithExtensions.Handler;
                objectId = dataRows.Rows[0]["parent_HandlerObjectId"].ToString();
            }
            if (dataRows.Rows[0]["parent_LocationObjectId"].ToString().Length > 0)
            {
                objectType = ObjectsTypesWithExtensions.Location;
                objectId = dataRows.Rows[0]["parent_LocationObjectId"].ToString();
            }
            if (dataRows.Rows[0]["parent_SubscriberObjectId"].ToString().Length > 0)
            {
                objectType = ObjectsTypesWithExtensions.User;
                objectId = dataRows.Rows[0]["parent_SubscriberObjectId"].ToString();
            }
            // The row's existence alone decides the true result; the description is filled in even
            // when it reports an error or no match.
            pMatchDescription = GetObjectDescription(objectId, objectType);
            return true;
        }
        /// <summary>
        /// Object kinds that can own an extension; GetObjectDescription picks the view and label
        /// from the value.
        /// </summary>
        public enum ObjectsTypesWithExtensions
        {
            User,
            Handler,
            PublicDistributionList,
            Contact,
            Location
        }
        /// <summary>
        /// Returns "[Label] DisplayName x Extension" for an object, for example a user named Front
        /// Desk with extension 100 gives "[User] Front Desk x 100"; the " x " part is left out when
        /// the extension is empty. Handlers first read ObjectType from vw_Handler and map 3, 6 and
        /// 5 to the call, name lookup and interview handler views; other values and failed lookups
        /// return "[Unknown Handler Type]". A query failure or missing row returns error text
        /// instead of throwing.
        /// </summary>
        public string GetObjectDescription(string pObjectId, ObjectsTypesWithExtensions pObjectType)
        {
            string queryString;
            string retVal;
            switch (pObjectType)
            {
                case ObjectsTypesWithExtensions.Handler:
                    string objectSubType = GetSingleValueFromQuery("SELECT ObjectType FROM vw_Handler WHERE ObjectId=?",
                        false, "", pObjectId);
                    if (objectSubType.Length == 0)
                    {
                        Logger.Log("(error) unable to get objectType for handler in GetObjectDescription on ConnectionObjectDatabaseFunctions.cs:" + pObjectId, true, true);
                        return "[Unknown Handler Type]";
                    }
                    if (objectSubType.Equals("3"))
                    {
                        retVal = "[Call Hanlder] ";
                        queryString = "SELECT DisplayName, DTMFAccessId FROM vw_CallHandler WHERE ObjectId=?";
                    }
                    else if (objectSubType.Equals("6"))
                    {
                        retVal = "[Name Lookup Hanlder] ";
                        queryString = "SELECT DisplayName, DTMFAccessId FROM vw_DirectoryHandler WHERE ObjectId=?";
                    }
                    else if (objectSubType.Equals("5"))
                    {
                        retVal = "[Interview Hanlder] ";
                        queryString = "SELECT DisplayName, DTMFAccessId FROM vw_InterviewHandler WHERE ObjectId=?";
                    }
                    else
                    {
                        Logger.Log("(error) unknown handler type encountered in in GetObjectDescription on ConnectionObjectDatabaseFunctions.cs:" + objectSubType, true, true);
                        return "[Unknown Handler Type]";
                    }
                    break;
                case ObjectsTypesWithExtensions.User:
                    retVal = "[User] ";
                    queryString = "SELECT DisplayName, DTMFAccessId FROM vw_GlobalUser WHERE ObjectId=?";
                    break;
                case ObjectsTypesWithExtensions.PublicDistributionList:
                    retVal = "[Distribution List] ";
                    queryString = "SELECT DisplayName, DTMFAccessId FROM vw_DistributionList WHERE ObjectId=?";
                    break;
                case ObjectsTypesWithExtensions.Contact:
                    retVal = "[Contact] ";
                    queryString = "SELECT DisplayName, DTMFAccessId FROM vw_Contact WHERE ObjectId=?";
                    break;
                case ObjectsTypesWithExtensions.Location:
                    retVal = "[Location] ";
                    queryString = "SELECT DisplayName, DTMFAccessId FROM vw_Location WHERE ObjectId=?";
                    break;
                default:
                    Logger.Log("(error) invalid object type passed to GetObjectDescription:" + pObjectType, true, true);
                    return "(error) invalid object type passed to GetObjectDescription:" + pObjectType;
            }
            DataTable dataRows;
            var dbResult = FillDataTableBlocking(queryString, out dataRows, false, pObjectId);
            if (!dbResult.Successful)
            {
                Logger.Log("(error) fetching data in GetObjectDescription on ConnectionADONETDatabaseFunctions.cs:" + dbResult, true, true);
                return "(error): " + dbResult;
            }
            if (dataRows.Rows.Count == 0)
            {
                Logger.Log("(error) no match found for object in GetObjectDescription on ConnectionADONETDatabaseFunctions with query=" + dbResult.SqlQuery, true, true);
                return "NO MATCH FOUND";
            }
            // Only the first row is described; DisplayName and DTMFAccessID are read by name from
            // the two selected columns.
            retVal += dataRows.Rows[0]["DisplayName"];
            if (dataRows.Rows[0]["DTMFAccessID"].ToString().Length > 0)
            {
                retVal += " x " + dataRows.Rows[0]["DTMFAccessId"];
            }
            return retVal;
        }

        #endregion //fetch and manipulate data functions

        /// <summary>
        /// Combo-box item pairing a display name with an object id; ToString returns the name,
        /// which the ComboBox shows, and ObjectId is what the selection helpers read back and
        /// compare.
        /// </summary>
        private class ConnectionObject
        {
            private string DisplayName { get; set; }
            public string ObjectId { get; private set; }
            public ConnectionObject(string pDisplayName, string pObjectId)
            {
                DisplayName = pDisplayName;
                ObjectId = pObjectId;
            }
            public override string ToString()
            {
                return DisplayName;
            }
        }
        #endregion //database manipulation functions
    }
}
