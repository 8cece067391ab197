/*
 * Runs the connection object's database helper end to end against a live server on the loopback
 * address. The tests cover connecting, ad hoc queries, building stored procedure text, object
 * lookups, extension checks, action descriptions and filling WinForms combo boxes. Every test
 * except the connect test uses the helper opened by the instance field, and xUnit builds a new
 * class instance for each test. The assembly attribute turns off parallel runs because tests
 * change shared rows and one test deliberately holds the helper's lock from a second thread.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Calranex.Unity.Connection;
using IBM.Data.Informix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MessageArchiver.Tests
{
    // against the stand-in server that stubs/unity-db/start makes
    public class DatabaseTests
    {
        /// <summary>
        /// Opens a connection with a fixed account. The optional password lets the connect test
        /// also try a login that the server rejects.
        /// </summary>
        internal static ConnectionServer Connect(string pPassword = "ArchivePass1")
        {
            return new ConnectionServer("127.0.0.1", "archiveadmin", pPassword);
        }

        /// <summary>
        /// Because xUnit makes a new instance per test, each test gets a freshly opened helper, and
        /// property changes such as PrimaryLocationObjectId do not carry over. If login failed,
        /// this would be null, as the refused connection in the connect test shows.
        /// </summary>
        private readonly ConnectionAdoNetDatabaseFunctions _db = Connect().DatabaseFunctions;

        [Fact]
        public void ConnectOpensTheDatabaseSetsTheLockModeAndReadsTheVersion()
        {
            var server = Connect();
            Assert.Equal(ConnectionStatus.Connected, server.DatabaseConnectionStatus);
            // A successful connect must leave the helper's own connection open.
            Assert.Equal(ConnectionState.Open, server.DatabaseFunctions.GetIfxConnectionStatus());
            // Connecting also sets the session lock timeout, so it reads back as five minutes.
            Assert.Equal("5min", server.DatabaseFunctions.GetSingleValueFromQuery("SHOW lock_timeout"));
            // The server reports 12.5.1.11900-12, and fields are compared from first to last.
            // 12.4.9.99999.99 still passes because 4 < 5 decides before the larger later fields
            // count. 12.5.1.11900.13 fails only on its last field.
            Assert.True(server.IsConnectionVersionAtLeast(12, 5, 1, 11900, 12));
            Assert.True(server.IsConnectionVersionAtLeast(8, 5, 0, 0, 0));
            Assert.True(server.IsConnectionVersionAtLeast(12, 4, 9, 99999, 99));
            Assert.False(server.IsConnectionVersionAtLeast(12, 5, 1, 11900, 13));
            Assert.False(server.IsConnectionVersionAtLeast(12, 6, 0, 0, 0));
            Assert.False(server.IsConnectionVersionAtLeast(13, 0, 0, 0, 0));

            // A bad password must not throw. It leaves the status NotConnected and no database
            // helper at all.
            var refused = Connect("wrong");
            Assert.Equal(ConnectionStatus.NotConnected, refused.DatabaseConnectionStatus);
            Assert.Null(refused.DatabaseFunctions);
        }

        [Fact]
        public void QueriesReadAndWriteTheServer()
        {
            // Values bind positionally to each ? placeholder.
            Assert.Equal("1", _db.GetSingleValueFromQuery("SELECT Value FROM vw_Configuration WHERE FullName=?", false, "", "System.API.CumiAccessSecureMessageAttachments"));
            // With the flag set and no matching row, the supplied default comes back instead of an
            // empty result.
            Assert.Equal("none", _db.GetSingleValueFromQuery("SELECT Value FROM vw_Configuration WHERE FullName=?", true, "none", "no.such.item"));
            Assert.Equal("12.5.1.11900-12", _db.GetConfigurationString("System.Version"));
            // An empty configuration name yields an empty string, not an error.
            Assert.Equal("", _db.GetConfigurationString(""));
            Assert.Equal(2, _db.GetCount("SELECT COUNT(*) FROM vw_Role"));
            // A failing query makes GetCount return 0 instead of throwing.
            Assert.Equal(0, _db.GetCount("SELECT COUNT(*) FROM no_such_table"));
            Assert.Equal("role-greetadmin", _db.GreetingsAdministratorRoleObjectId);
            Assert.Equal(new[] { "UnityMbxDb1" }, _db.GetMailstoresList());
            Assert.True(_db.ConnectionConversationNameExists("subsignin"));
            Assert.False(_db.ConnectionConversationNameExists("nosuchconversation"));

            // ExecuteNonQuery returns the affected row count. ExecuteQuery only reports success,
            // and a bad table gives false.
            Assert.Equal(1, _db.ExecuteNonQuery("INSERT INTO vw_Conversation VALUES (?)", "TestConversation"));
            Assert.True(_db.ExecuteQuery("DELETE FROM vw_Conversation WHERE ConversationName=?", "TestConversation"));
            Assert.False(_db.ExecuteQuery("SELECT * FROM no_such_table"));
            // Confirms the delete took effect, so later tests see only the seeded conversations.
            Assert.Equal(0, _db.GetCount("SELECT COUNT(*) FROM vw_Conversation WHERE ConversationName='TestConversation'"));

            IfxDataReader reader;
            // An IfxParameter object can be passed straight through. The reader is indexed right
            // after the call without Read, so the helper must return it already on its first row.
            Assert.True(_db.FillDataReader("SELECT RoleName FROM vw_Role WHERE ObjectId=?", out reader, true, new IfxParameter("", IfxType.NVarChar) { Value = "role-delegate" }).Successful);
            Assert.Equal("Mailbox Access Delegate Account", reader["RoleName"]);
            // A query that returns no rows counts as unsuccessful.
            Assert.False(_db.FillDataReader("SELECT * FROM vw_Role WHERE ObjectId='none'", out reader, true).Successful);
            DataSet dataSet;
            Assert.True(_db.FillDataSetBlocking("SELECT DisplayName, IsPrimary FROM vw_CallHandler ORDER BY ObjectId", out dataSet).Successful);
            // IsPrimary comes back as a boxed short. Comparing it with a plain 1 (a boxed int)
            // would fail, so the cast is required.
            Assert.Equal((short)1, dataSet.Tables[0].Rows[0]["IsPrimary"]);
            Assert.False(_db.FillDataSetBlocking("SELECT * FROM vw_Role WHERE ObjectId='none'", out dataSet, true).Successful);
            DataTable table;
            // The parameter values mix a string and an int, and each binds to its ? in order.
            Assert.True(_db.FillDataTableBlocking("SELECT Alias FROM vw_Alias WHERE Object_GlobalUserObjectId=? AND 1=?", out table, true, "user-1", 1).Successful);
            Assert.Equal("jsmith", table.Rows[0][0]);
            Assert.False(_db.FillDataTableBlocking("SELECT * FROM no_such_table", out table).Successful);
            // The null is wrapped in an array on purpose. A bare null would bind as the params
            // array itself, not as one null value. The query then matches nothing, yet it still
            // succeeds with the flag false.
            Assert.True(_db.FillDataTableBlocking("SELECT Alias FROM vw_Alias WHERE Object_GlobalUserObjectId=?", out table, false, new object[] { null }).Successful);
            Assert.Empty(table.Rows);

            // a query that waits longer than the lock's 20 s fails
            var slowQuery = new Thread(() => _db.FillDataTableBlocking("SELECT 1 FROM pg_sleep(22)", out _));
            // The background call sleeps on the server for 22 seconds while it holds the helper.
            slowQuery.Start();
            // Waits so the slow thread takes the helper's lock before the next call tries to.
            Thread.Sleep(500);
            // This call waits for the lock, gives up before the sleep ends, and reports failure
            // instead of blocking the full 22 seconds.
            var lockedOut = _db.FillDataTableBlocking("SELECT 1", out table);
            // Joins so the slow query is finished before the connection is cycled below.
            slowQuery.Join();
            Assert.False(lockedOut.Successful);

            // Cycling drops and reopens the connection, which must be open again afterwards.
            Assert.True(_db.CycleDatabaseConnection());
            Assert.Equal(ConnectionState.Open, _db.GetIfxConnectionStatus());
        }

        [Fact]
        public void StoredProceduresAreBuiltAndRun()
        {
            // Starts building a procedure call that the AddCommandParam calls append to, in order.
            Assert.True(_db.StartNewCommand("csp_test"));
            // The string overload quotes text and doubles embedded single quotes, so O'Brien
            // becomes 'O''Brien'. LVarChar and NVarChar values get an ::lvarchar cast.
            _db.AddCommandParam("pName", IfxType.LVarChar, "O'Brien");
            // The text "null" or "NULL", in either case, is written as a bare NULL. Only the
            // string types add the cast after it.
            _db.AddCommandParam("pNote", IfxType.NVarChar, "null");
            _db.AddCommandParam("pCount", IfxType.Integer, "NULL");
            // An empty VarChar value is left out of the call entirely.
            _db.AddCommandParam("pSkipped", IfxType.VarChar, "");
            _db.AddCommandParam("pWhen", IfxType.DateTime, "2026-01-02 03:04:05");
            // A "0" with the flag true is dropped. The int overload does the same for pIntZero.
            _db.AddCommandParam("pZero", IfxType.Integer, "0", true);
            // Numeric strings are trimmed, so " 7 " is written as 7.
            _db.AddCommandParam("pSize", IfxType.SmallInt, " 7 ");
            // For Boolean, "True" and "1" become 1 and any other text, such as "yes", becomes 0.
            _db.AddCommandParam("pTrue", IfxType.Boolean, "True");
            _db.AddCommandParam("pOne", IfxType.Boolean, "1");
            _db.AddCommandParam("pOther", IfxType.Boolean, "yes");
            _db.AddCommandParam("pText", IfxType.VarChar, "a'b");
            _db.AddCommandParam("pIntZero", IfxType.Integer, 0, true);
            _db.AddCommandParam("pInt", IfxType.Integer, 3);
            // The last argument acts as a floor here: 2 against 3 is dropped, while pHigh with 3
            // against 3 is kept.
            _db.AddCommandParam("pLow", IfxType.BigInt, 2L, 3);
            _db.AddCommandParam("pHigh", IfxType.Int8, 3L, 3);
            // A long passed for a Boolean becomes 1 when nonzero. A bool passed for a SmallInt
            // becomes 0 or 1.
            _db.AddCommandParam("pLongFlag", IfxType.Boolean, 5L);
            _db.AddCommandParam("pFlag", IfxType.SmallInt, false);
            _db.AddCommandParam("pDate", IfxType.DateTime, new DateTime(2026, 5, 6, 7, 8, 9));
            // A string that does not parse as a DateTime is silently left out.
            _db.AddCommandParam("pBadDate", IfxType.DateTime, "not a date");
            // The expected text shows the audit alias and component always come first. The
            // remaining parameters follow in the order they were added, without the dropped ones.
            // DateTime values are cast as datetime year to fraction.
            Assert.Equal("execute procedure csp_test ( pAuditAlias='archiveadmin',pAuditComponent='MessageArchiver',pName='O''Brien'::lvarchar," +
                         "pNote=NULL::lvarchar,pCount=NULL,pWhen='2026-01-02 03:04:05'::datetime year to fraction,pSize=7,pTrue=1,pOne=1,pOther=0," +
                         "pText='a''b',pInt=3,pHigh=3,pLongFlag=1,pFlag=0,pDate='2026-05-06 07:08:09'::datetime year to fraction)", _db.GetProcString());

            // Each call returns a new .wav name and registers it as a row tagged with the
            // MessageArchiver audit component.
            string first = _db.GetRemoteFileName(), second = _db.GetRemoteFileName();
            Assert.NotEqual(first, second);
            Assert.EndsWith(".wav", first);
            // A freshly allocated file is not marked deleted until its TimeDeleted is set in the
            // past.
            Assert.False(_db.IsStreamFileMarkedDeleted(first));
            Assert.Equal(1, _db.GetCount("SELECT COUNT(*) FROM vw_StreamFile WHERE FileName=? AND AuditComponent='MessageArchiver'", first));
            _db.ExecuteNonQuery("UPDATE vw_StreamFile SET TimeDeleted=now() - interval '1 hour' WHERE FileName=?", first);
            Assert.True(_db.IsStreamFileMarkedDeleted(first));

            // Counts first, so the check below proves ExecuteProc added exactly one stream file
            // row.
            int files = _db.GetCount("SELECT COUNT(*) FROM vw_StreamFile");
            Assert.True(_db.StartNewCommand("csp_allocatevoicefile"));
            Assert.True(_db.ExecuteProc().Successful);
            Assert.Equal(files + 1, _db.GetCount("SELECT COUNT(*) FROM vw_StreamFile"));
            // With the flag false, starting an unknown procedure still returns true. The failure
            // only shows when ExecuteProc runs it.
            Assert.True(_db.StartNewCommand("csp_nosuchprocedure", false));
            string objectId;
            Assert.False(_db.ExecuteProc(out objectId).Successful);

            // a command left unfinished holds the lock until ClearProcMonitor releases it
            Assert.True(_db.StartNewCommand("csp_allocatevoicefile"));
            // Releases the lock held by the unfinished command. Without this call, the other
            // thread's StartNewCommand would block.
            _db.ClearProcMonitor();
            bool ran = false;
            // The second command must start and run on another thread once the lock is free.
            var otherThread = new Thread(() => ran = _db.StartNewCommand("csp_allocatevoicefile") && _db.ExecuteProc(out objectId).Successful);
            otherThread.Start();
            // Join(5000) returns false on a timeout, and && then skips reading ran.
            Assert.True(otherThread.Join(5000) && ran);
        }

        [Fact]
        public void FindingObjectsReturnsTheirIds()
        {
            int count;
            string id, description, handler, alias, extension, first, last, name, location;
            // Alias matching ignores case, so "JSmith" finds the jsmith user.
            Assert.True(_db.FindUserByAliasOrExtension("JSmith", "1001", false, out count, out id, out description));
            Assert.Equal("user-1", id);
            // Setting the location and passing true limits the search to that location. The user
            // found by extension alone is in loc-1.
            _db.PrimaryLocationObjectId = "loc-1";
            Assert.True(_db.FindUserByAliasOrExtension("", "1001", true, out count, out id, out description));
            // Handler names also match regardless of case.
            Assert.True(_db.FindHandlerByNameOrExtension("opening greeting", "", out count, out id, out description));
            Assert.Equal("ch-2", id);
            Assert.True(_db.FindInterviewHandlerByNameOrExtension("", "1002", out count, out id, out description));
            Assert.Equal("ih-1", id);
            Assert.True(_db.FindNameLookupHandlerByNameOrExtension("System Directory Handler", "1003", out count, out id, out description));
            Assert.Equal("dh-1", id);
            // With exactly one match, the count is 1 and the description names the alias that
            // matched.
            Assert.True(_db.FindDistributionListByAliasNameOrExtension("allvoicemailusers", "", "1004", out count, out id, out description, true));
            Assert.Equal(new object[] { 1, "dl-1", "Distribution List with alias=allvoicemailusers" }, new object[] { count, id, description });
            // Returns the user's call handler, names and location along with the id.
            Assert.True(_db.FetchUserInfoByAliasOrExtension("jsmith", "", true, out count, out id, out handler, out alias, out extension, out first, out last, out name, out location));
            Assert.Equal(new[] { "user-1", "ch-1", "jsmith", "1001", "John", "Smith", "John Smith", "loc-1" }, new[] { id, handler, alias, extension, first, last, name, location });
            Assert.Equal("1000", _db.GetPrimaryDtmfAccessId("ch-2"));
            Assert.Equal("jdoe", _db.GetAliasOfObject("contact-1"));

            Assert.False(_db.FindUserByAliasOrExtension("nobody", "", false, out count, out id, out description));
            // Any lookup with no match reports this fixed text.
            Assert.Equal("No matches found", description);
            Assert.False(_db.FindHandlerByNameOrExtension("", "9999", out count, out id, out description));
            Assert.False(_db.FindInterviewHandlerByNameOrExtension("nobody", "", out count, out id, out description));
            Assert.False(_db.FindNameLookupHandlerByNameOrExtension("nobody", "", out count, out id, out description));
            Assert.False(_db.FindDistributionListByAliasNameOrExtension("", "nobody", "", out count, out id, out description));
            Assert.False(_db.FetchUserInfoByAliasOrExtension("", "9999", false, out count, out id, out handler, out alias, out extension, out first, out last, out name, out location));
            // A failed fetch leaves count at 0.
            Assert.Equal(0, count);
            // An unknown object yields an empty DTMF id.
            Assert.Equal("", _db.GetPrimaryDtmfAccessId("nothing"));

            // Copies one user, call handler, interview handler, directory handler and distribution
            // list under new ids. Each lookup below then sees two matches and must refuse to
            // choose.
            const string copies = "INSERT INTO vw_GlobalUser SELECT 'user-2', Alias, DisplayName, DTMFAccessId, PartitionObjectId, LocationObjectId, IsTemplate FROM vw_GlobalUser WHERE ObjectId='user-1';" +
                                  "INSERT INTO vw_Subscriber SELECT 'user-2', CallHandlerObjectId, Alias, FirstName, LastName, DisplayName, DTMFAccessId, PartitionObjectId, LocationObjectId, IsTemplate FROM vw_Subscriber;" +
                                  "INSERT INTO vw_CallHandler SELECT 'ch-3', DisplayName, DTMFAccessId, PartitionObjectId, NULL, 0, 0, LocationObjectId FROM vw_CallHandler WHERE ObjectId='ch-2';" +
                                  "INSERT INTO vw_InterviewHandler SELECT 'ih-2', DisplayName, DTMFAccessId, PartitionObjectId FROM vw_InterviewHandler;" +
                                  "INSERT INTO vw_DirectoryHandler SELECT 'dh-2', DisplayName, DTMFAccessId, PartitionObjectId FROM vw_DirectoryHandler;" +
                                  "INSERT INTO vw_DistributionList SELECT 'dl-2', Alias, DisplayName, DTMFAccessId, PartitionObjectId, LocationObjectId FROM vw_DistributionList";
            _db.ExecuteNonQuery(copies);
            try
            {
                Assert.False(_db.FindUserByAliasOrExtension("jsmith", "", false, out count, out id, out description));
                // Two users share the alias, so the lookup fails and reports a count of 2 with a
                // "multiple" description.
                Assert.Equal(new object[] { 2, "Multiple users match alias and extension" }, new object[] { count, description });
                Assert.False(_db.FindHandlerByNameOrExtension("Opening Greeting", "1000", out count, out id, out description));
                Assert.Equal(2, count);
                Assert.False(_db.FindInterviewHandlerByNameOrExtension("Customer Survey", "1002", out count, out id, out description));
                Assert.Equal(2, count);
                Assert.False(_db.FindNameLookupHandlerByNameOrExtension("", "1003", out count, out id, out description));
                Assert.Equal(2, count);
                Assert.False(_db.FindDistributionListByAliasNameOrExtension("", "All Voice Mail Users", "1004", out count, out id, out description));
                Assert.Equal(2, count);
                Assert.False(_db.FetchUserInfoByAliasOrExtension("jsmith", "1001", false, out count, out id, out handler, out alias, out extension, out first, out last, out name, out location));
                Assert.Equal(2, count);
            }
            finally
            {
                // Runs in finally so a failed assert cannot leave duplicates behind for the other
                // tests.
                _db.ExecuteNonQuery("DELETE FROM vw_GlobalUser WHERE ObjectId='user-2'; DELETE FROM vw_Subscriber WHERE ObjectId='user-2'; DELETE FROM vw_CallHandler WHERE ObjectId='ch-3';" +
                                    "DELETE FROM vw_InterviewHandler WHERE ObjectId='ih-2'; DELETE FROM vw_DirectoryHandler WHERE ObjectId='dh-2'; DELETE FROM vw_DistributionList WHERE ObjectId='dl-2'");
            }
        }

        [Fact]
        public void ExtensionsAreCheckedAndDescribed()
        {
            // By default, an empty extension passes. The third argument false makes empty input
            // fail.
            Assert.True(ConnectionAdoNetDatabaseFunctions.IsValidExtension(""));
            Assert.False(ConnectionAdoNetDatabaseFunctions.IsValidExtension("", 0, false));
            // Surrounding spaces are trimmed before the length check, so " 1234 " meets a length
            // of 4 while "123" does not.
            Assert.True(ConnectionAdoNetDatabaseFunctions.IsValidExtension(" 1234 ", 4));
            Assert.False(ConnectionAdoNetDatabaseFunctions.IsValidExtension("123", 4));
            // Letters and a minus sign both make an extension invalid.
            Assert.False(ConnectionAdoNetDatabaseFunctions.IsValidExtension("12a4"));
            Assert.False(ConnectionAdoNetDatabaseFunctions.IsValidExtension("-12"));

            string description;
            // The description is built as "[type] display name x extension", whatever kind of
            // object owns the extension.
            Assert.True(_db.ExtensionExists("1001", "part-1", out description));
            Assert.Equal("[User] John Smith x 1001", description);
            Assert.True(_db.ExtensionExists("1000", "part-1", out description));
            Assert.Equal("[Call Hanlder] Opening Greeting x 1000", description);
            Assert.True(_db.ExtensionExists("1003", "part-1", out description));
            Assert.Equal("[Name Lookup Hanlder] System Directory Handler x 1003", description);
            Assert.True(_db.ExtensionExists("1004", "part-1", out description));
            Assert.Equal("[Distribution List] All Voice Mail Users x 1004", description);
            Assert.True(_db.ExtensionExists("1005", "part-1", out description));
            Assert.Equal("[Contact] Jane Doe x 1005", description);
            // Extensions are checked only within the given partition, so the same number elsewhere
            // is free.
            Assert.False(_db.ExtensionExists("1001", "other-partition", out description));
            Assert.False(_db.ExtensionExists("", "part-1", out description));
            // GetObjectDescription uses the same format. For the Handler type, an unknown id gives
            // its own placeholder text, while an unknown user gives "NO MATCH FOUND".
            Assert.Equal("[Interview Hanlder] Customer Survey x 1002", _db.GetObjectDescription("ih-1", ConnectionAdoNetDatabaseFunctions.ObjectsTypesWithExtensions.Handler));
            Assert.Equal("[Unknown Handler Type]", _db.GetObjectDescription("none", ConnectionAdoNetDatabaseFunctions.ObjectsTypesWithExtensions.Handler));
            Assert.Equal("NO MATCH FOUND", _db.GetObjectDescription("none", ConnectionAdoNetDatabaseFunctions.ObjectsTypesWithExtensions.User));
        }

        [Fact]
        public void ActionsAreDescribed()
        {
            // Simple numeric action ids such as 0, 4 and 8 map to fixed texts. An id with no
            // mapping, like 99, is reported as an error.
            Assert.Equal("Ignore Key", _db.GetActionDescription("", 0, "", ""));
            Assert.Equal("Take Message", _db.GetActionDescription("", 4, "", ""));
            Assert.Equal("Route from next call routing rule", _db.GetActionDescription("", 8, "", ""));
            Assert.Equal("(error) invalid action ID:99", _db.GetActionDescription("", 99, "", ""));
            // For action 7, the last argument is read as an id whose alternate contact number is
            // shown. An unknown id gives a placeholder instead.
            Assert.Equal("Transfer to alternate contact number:5551234", _db.GetActionDescription("", 7, "", "menu-1"));
            Assert.Equal("Transfer to alternate contact number:[EMPTU]", _db.GetActionDescription("", 7, "", "none"));
            // Action 2 routes by conversation name, so an empty name is an error.
            Assert.StartsWith("(error) invalid empty conversaton name", _db.GetActionDescription("", 2, "", ""));
            Assert.Equal("Route to user sign in", _db.GetActionDescription("SubSignIn", 2, "", ""));
            Assert.Equal("Route to user system transfer", _db.GetActionDescription("AvConvSystemTransfer", 2, "", ""));
            Assert.Equal("(error) invalid conversation name:Nothing", _db.GetActionDescription("Nothing", 2, "", ""));
            // The third argument is the target object. An id that resolves to nothing is described
            // as an invalid link.
            Assert.Equal("Route to name lookup handler:System Directory Handler", _db.GetActionDescription("AD", 2, "dh-1", ""));
            Assert.Equal("Invalid Link!", _db.GetActionDescription("AD", 2, "none", ""));
            // ch-1 is a user's call handler, so it is described as a subscriber, while ch-2 is
            // described as a plain call handler.
            Assert.Equal("Ring phone for subscriber:John Smith", _db.GetActionDescription("PHTransfer", 2, "ch-1", ""));
            Assert.Equal("Ring phone for call handler=Opening Greeting", _db.GetActionDescription("PHTransfer", 2, "ch-2", ""));
            Assert.Equal("Send to greeting for subscriber:John Smith", _db.GetActionDescription("PHGreeting", 2, "ch-1", ""));
            Assert.Equal("Send to greeting for call handler=Opening Greeting", _db.GetActionDescription("PHGreeting", 2, "ch-2", ""));
            Assert.Equal("Send to interviewer:Customer Survey", _db.GetActionDescription("CHInterview", 2, "ih-1", ""));
            Assert.Equal("Send to interviewer:Invalid Link!", _db.GetActionDescription("PHInterview", 2, "none", ""));
        }

        [Fact]
        public void UniqueColumnsAreKnownPerTable()
        {
            // Returns the columns that identify a row, with two columns for the recipient table.
            // An empty table name gives an empty array.
            Assert.Equal(new[] { "ConversationName" }, ConnectionAdoNetDatabaseFunctions.GetUniqueColumnForTable("VW_Conversation"));
            Assert.Equal(new[] { "BroadcastMessageObjectID", "SubscriberObjectID" }, ConnectionAdoNetDatabaseFunctions.GetUniqueColumnForTable("tbl_BroadcastMessageRecipient"));
            Assert.Empty(ConnectionAdoNetDatabaseFunctions.GetUniqueColumnForTable(""));
            Assert.Equal(1, ConnectionAdoNetDatabaseFunctions.IntFromBool(true));
            Assert.Equal(0, ConnectionAdoNetDatabaseFunctions.IntFromBool(false));
        }

        [Fact]
        public void ComboBoxesHoldObjects()
        {
            var comboBox = new ComboBox();
            // The where clause filters rows, and the last argument adds a first item with no id
            // before the rows.
            _db.FillComboBoxWithObjects(comboBox, "vw_CallHandler", "DisplayName", "ObjectId", false, "IsPrimary=0", "(none)");
            Assert.Equal(new[] { "(none)", "Opening Greeting" }, comboBox.Items.Cast<object>().Select(o => o.ToString()));
            // Right after filling, the current item carries no id, so an empty string comes back.
            Assert.Equal("", ConnectionAdoNetDatabaseFunctions.GetIdFromCurrentComboBoxItem(comboBox));
            Assert.True(ConnectionAdoNetDatabaseFunctions.SetSelectedComboBoxItemById(comboBox, "ch-2"));
            Assert.Equal("ch-2", ConnectionAdoNetDatabaseFunctions.GetIdFromCurrentComboBoxItem(comboBox));
            // Selecting an id that is not in the box returns false.
            Assert.False(ConnectionAdoNetDatabaseFunctions.SetSelectedComboBoxItemById(comboBox, "none"));
            Assert.Equal("Opening Greeting", ConnectionAdoNetDatabaseFunctions.GetComboBoxDisplayNameByItemId(comboBox, "ch-2"));
            Assert.Equal("", ConnectionAdoNetDatabaseFunctions.GetComboBoxDisplayNameByItemId(comboBox, "none"));

            // Without an explicit filter, the rows are limited to PrimaryLocationObjectId. loc-1
            // gives both handlers and an unknown location gives none.
            _db.PrimaryLocationObjectId = "loc-1";
            _db.FillComboBoxWithObjects(comboBox, "vw_CallHandler", "DisplayName", "ObjectId");
            Assert.Equal(2, comboBox.Items.Count);
            _db.PrimaryLocationObjectId = "elsewhere";
            _db.FillComboBoxWithObjects(comboBox, "vw_CallHandler", "DisplayName", "ObjectId");
            Assert.Empty(comboBox.Items);
            // An emptied box cannot select anything.
            Assert.False(ConnectionAdoNetDatabaseFunctions.SetSelectedComboBoxItemById(comboBox, "ch-2"));
        }

        [Fact]
        public void BackgroundFetchesCloseTheirSplashAndHandBackTheRows()
        {
            DataTable table;
            // The row is read right after the call, so the background fill must have finished and
            // returned its table.
            Assert.True(_db.FillTableBackground("SELECT RoleName FROM vw_Role ORDER BY RoleName", out table).Successful);
            Assert.Equal("Greeting Administrator", table.Rows[0][0]);
            DataSet dataSet;
            Assert.True(_db.FillDataSetBackground("SELECT Alias FROM vw_Alias", out dataSet).Successful);
            Assert.Equal(2, dataSet.Tables[0].Rows.Count);
            // The table's oid comes back as text and is passed on as the second argument.
            string roleTable = _db.GetSingleValueFromQuery("SELECT 'vw_role'::regclass::oid");
            Assert.True(_db.FillDataSetSortedColumnNamesBackground("vw_Role", roleTable, out dataSet));
            // Column names come back sorted.
            Assert.Equal(new[] { "objectid", "rolename" }, dataSet.Tables[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, dataSet.Tables[0].Rows.Count);
            // An oid of "0" matches no table, so the call returns false.
            Assert.False(_db.FillDataSetSortedColumnNamesBackground("vw_Role", "0", out dataSet));
            // The repeated call succeeds again, so the earlier failure leaves nothing that blocks
            // the next fill.
            Assert.True(_db.FillDataSetSortedColumnNamesBackground("vw_Role", roleTable, out dataSet));

            string columnsTable = _db.GetSingleValueFromQuery("SELECT 'syscolumns'::regclass::oid");
            // With true, the result is capped at 100 rows. With false, every row comes back.
            Assert.True(_db.FillDataSetSortedColumnNamesBlocking("syscolumns", columnsTable, out dataSet, true).Successful);
            Assert.Equal(100, dataSet.Tables[0].Rows.Count);
            Assert.True(_db.FillDataSetSortedColumnNamesBlocking("syscolumns", columnsTable, out dataSet, false).Successful);
            Assert.True(dataSet.Tables[0].Rows.Count > 100);
        }
    }
}
