using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.MicroFocus.ContentManager.Client;
using PriraTor.Connectors.Sdk.Client;
using Xunit;

public class ConnectorTests
{
    const string DOCUMENT = "RecordType=Document";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder. The trailing
    /// "/" lets file names be appended directly.
    /// </summary>
    readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + "/";

    /// <summary>
    /// Console output and the current directory are process-wide, so they are reset on every call.
    /// Relative names such as "x" and "store.json" then resolve inside the test folder.
    /// </summary>
    string Run(int exit_code, params string[] args)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Environment.CurrentDirectory = _folder;
        File.WriteAllText("x", "X");
        Assert.Equal(exit_code, Program.Main(args.Concat(new[] { "ServiceBaseUrl=file://" + _folder }).ToArray()));
        return output.ToString();
    }

    /// <summary>
    /// Appending "" lets a JToken, such as a record's Document value, serve as the file name.
    /// </summary>
    string Read(object name) => File.ReadAllText(name + "");

    JToken Record(int index) => JObject.Parse(Read("store.json"))["Record"][index];

    /// <summary>
    /// Fields("New") gives Fields=[{"Name":"S","Value":"New"}]. Tests retarget it by replacing "F"
    /// with "RecordF", which gives UpdateRecordFields, or by replacing "Fields=" with "Error=".
    /// </summary>
    static string Fields(string value) => "Fields=[{\"Name\":\"S\",\"Value\":\"" + value + "\"}]";

    [Fact]
    public void RegistersTheProvidersAndDefinesTheConnectionSettings()
    {
        var actions = new ConnectorActions();
        new Connector().RegisterActions(null, actions);
        Assert.Equal("IJobImportDocuments IRoutingImportDocuments IKfiBrowse IKfiBrowse IUploadDocument IUploadDocument IUploadDocument IUploadDocument",
            string.Join(" ", actions.Registrations.Select(item => item.Action.Name)));
        // Settings that were not given are still listed, with empty values.
        Assert.EndsWith("Success\nServiceBaseUrl=file://" + _folder + "\nAuthenticationType=Basic\nUsername=\nPassword=\nImpersonateUser=\n", Run(0, "heartbeat"));
    }

    [Theory]
    [InlineData("Basic", "jane", "", "jane")]
    [InlineData("Windows", "john", "", "john")]
    [InlineData("Windows", "", "", null)]
    [InlineData("Windows", "john", "mary", "mary")]
    public void ChecksOutAsTheUserThatTheAuthenticationGives(string mode, string user, string impersonate, string expected)
    {
        Run(0, "NewRecord", DOCUMENT, "x");
        Run(0, "BulkImportDocuments", "AuthenticationType=" + mode, "Username=" + user, "ImpersonateUser=" + impersonate, "Query=Uri:1", "Checkout=true", _folder);
        // A null expectation stands for a blank Windows user, which falls back to the account
        // running the tests.
        Assert.Equal(expected ?? Environment.UserName, Record(0)["CheckedOutTo"]);
    }

    [Fact]
    public void ImportsEveryPageBeforeUpdatingAndChecksOut()
    {
        // Creates three records from three "x" files, each with S set to New.
        Run(0, "NewRecord", DOCUMENT, Fields("New"), "x", "x", "x");
        // With PageSize=2 the three matching records span two pages.
        var output = Run(0, "BulkImportDocuments", "Query=S:%V%", "{P}=new", "PageSize=2", "ReturnRecordFields=S", "Checkout=true", "CheckoutComments=c", "Update" + Fields("Done").Replace("F", "RecordF"),
            "SearchVariables=[{\"Name\":\"V\",\"Value\":\"{P}\",\"SaveOnCompletion\":true},{\"Name\":\"W\",\"Value\":\"{P}\"}]", _folder);

        Assert.Equal("X", Read("3"));
        Assert.Contains("<Title>x</Title>\n  <S>New</S>", Read("3.xml"));
        Assert.Equal("Done c", Record(2)["S"] + " " + Record(2)["CheckedOutComments"]);
        // V, saved on completion, is written back with {P} resolved to "new", while W keeps its
        // literal "{P}".
        Assert.Contains("\"new\",\"SaveOnCompletion\":true},{\"Name\":\"W\",\"Value\":\"{P}\"", output);
    }

    [Fact]
    public void ImportGivesAFailedRecordTheErrorFields()
    {
        Run(0, "NewRecord", DOCUMENT, "x", "x");
        // Removes the first record's stored content, which is named record-revision as 1-2.json
        // shows below, so that record's import fails.
        File.Delete("1-1");

        Run(1, "BulkImportDocuments", "Query=Uri:*", "UpdateRecordFieldsOn" + Fields("Failed").Replace("Fields=", "Error="), _folder);
        // This expects the failed first record to carry S=Failed while the second record has no S.
        Assert.Equal("Failed", $"{Record(0)["S"]}{Record(1)["S"]}");
    }

    [Fact]
    public void ImportWithoutAQueryIsAUserErrorAndCheckoutEnablesItsComments()
    {
        // Checkout is given twice; the later false leaves CheckoutComments reported as disabled.
        var output = Run(1, "BulkImportDocuments", "Checkout=true", "Checkout=false", _folder);
        Assert.Contains("User error: A valid query is required", output);
        Assert.Contains("\nCheckoutComments= (disabled)\n", output);
        Assert.Contains("\nCheckoutComments=\n", Run(1, "BulkImportDocuments", "Checkout=true", _folder));
    }

    [Fact]
    public void NewRecordStoresTheFileWithItsTitleAndFields()
    {
        File.WriteAllText(_folder + "a.pdf", "A");
        // The record number is the last two digits of the current year followed by /1. Title takes
        // {T}, resolved to Invoice.
        Assert.Contains("\n" + DateTime.Now.ToString("yy") + "/1\n", Run(0, "NewRecord", DOCUMENT, "Title={T}", "{T}=Invoice", Fields("New"), _folder + "a.pdf"));
        Assert.Equal("Invoice New A", Record(0)["Title"] + " " + Record(0)["S"] + " " + Read(Record(0)["Document"]));
    }

    [Fact]
    public void NewRecordVersionChecksInTheNextRevision()
    {
        Run(0, "NewRecord", DOCUMENT, "x");
        Run(0, "BulkImportDocuments", "Query=Uri:1", "Checkout=true", _folder);
        Run(0, "NewRecordVersion", "Record=" + Record(0)["Number"], "store.json");
        // Check-in raises the revision to 2, stores the file as 1-2.json and leaves CheckedOutTo
        // empty.
        Assert.Equal("2 1-2.json ", Record(0)["RevisionNumber"] + " " + Record(0)["Document"] + " " + Record(0)["CheckedOutTo"]);
    }

    [Fact]
    public void NewRecordRenditionStoresTheFileAsThatType()
    {
        Run(0, "NewRecord", DOCUMENT, "x");
        Run(0, "NewRecordRendition", "Record=1", "RenditionType=Redacted", "x");
        Assert.Equal("1-Redacted", Record(0)["RedactedRendition"]);
    }

    [Fact]
    public void UpdateRecordMetadataSetsTheFields()
    {
        Run(0, "NewRecord", DOCUMENT, "x");
        Run(0, "UpdateRecordMetadata", "Record=1", Fields("Done"), "x");
        Assert.Equal("Done", Record(0)["S"]);
    }

    [Theory]
    [InlineData("NewRecord", "RecordType=", "A record type is required")]
    [InlineData("NewRecordVersion", "Record=nosuch", "Record 'nosuch' was not found")]
    public void AMissingRecordTypeOrRecordIsAUserError(string action, string setting, string message)
    {
        Assert.Contains("User error: " + message, Run(1, action, setting, "x"));
    }

    [Fact]
    public void LookupLocationsListsThoseOfTheQueryWhoseNameHoldsTheText()
    {
        File.WriteAllText(_folder + "store.json", "{'Location':[{'Uri':'1','Name':'Al','T':'G'},{'Uri':'2','Name':'Bo','T':'P'},{'Uri':'3','Name':'Al','T':'P'},{'Uri':'4','Name':'Al','T':'P'}]}");
        // T:p matches P regardless of case, which keeps Uris 2, 3 and 4. Of those, names holding
        // "a" are 3 and 4, and MaxResults=1 keeps only 3.
        Assert.Contains("\n3\tAl\nSuccess\n", Run(0, "LookupLocations", "Query=T:p", "MaxResults=1", "a"));
    }

    [Fact]
    public void LookupRecordsListsThoseOfTheQueryWhoseTitleHoldsTheText()
    {
        Run(0, "NewRecord", "RecordType=Memo", "store.json");
        Run(0, "NewRecord", DOCUMENT, "x", "store.json", "store.json");
        // The Document records are 2 (title x), 3 and 4 (title store). Only 3 and 4 hold "TOR"
        // regardless of case, and MaxResults=1 keeps 3.
        Assert.Contains("/3\tstore\nSuccess\n", Run(0, "LookupRecords", "Query=RecordType:Document", "MaxResults=1", "TOR"));
    }
}
