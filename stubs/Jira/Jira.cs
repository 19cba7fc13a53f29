// Stand-in for a Jira server on 127.0.0.1, kept in memory: the SOAP calls of jirasoapservice-v2 (RPC/encoded)
// that the add-in makes, and the licence route, which always answers 2 (not valid).
// Usage: Jira.exe PORT USER:PASSWORD[,USER:PASSWORD...] PROJECTKEY[,PROJECTKEY...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

public class JiraServer
{
    /// <summary>
    /// The issue types are fixed here, with ids 1 to 3 by position; real Jira returns the types
    /// configured on the server.
    /// </summary>
    private static readonly string[] issueTypes = { "Bug", "Task", "Improvement" };
    /// <summary>
    /// Tokens are kept until the process ends and never time out, unlike real Jira sessions.
    /// </summary>
    private Dictionary<string, string> users, sessions = new Dictionary<string, string>();
    private string[] projects;
    private HttpListener listener = new HttpListener();
    public Dictionary<string, Dictionary<string, string>> Issues = new Dictionary<string, Dictionary<string, string>>();
    public Dictionary<string, List<string>> Comments = new Dictionary<string, List<string>>();

    public static void Main(string[] args)
    {
        new JiraServer(int.Parse(args[0]), args[1], args[2]);
        System.Threading.Thread.Sleep(-1);
    }

    public JiraServer(int port, string users, string projects)
    {
        this.users = users.Split(',').Select(u => u.Split(':')).ToDictionary(u => u[0], u => u[1]);
        this.projects = projects.Split(',');
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new System.Threading.Thread(serve) { IsBackground = true }.Start();
    }

    private void serve()
    {
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string answer = "2";
            if (context.Request.Url.AbsolutePath != "/rest/outlook2jira/latest/info")
            {
                context.Response.ContentType = "text/xml; charset=utf-8";
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    lock (this)
                        answer = call(request.DocumentElement["Body", request.DocumentElement.NamespaceURI]);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    answer = "<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soapenv:Fault>";
                }
                answer = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                    + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:beans=\"http://beans.soap.rpc.jira.atlassian.com\"><soapenv:Body>" + answer + "</soapenv:Body></soapenv:Envelope>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    // Each argument is text, or the fields of a complex value, inline or referred to as href="#id".
    private string call(XmlElement body)
    {
        XmlElement method = body.ChildNodes.OfType<XmlElement>().First();
        List<object> args = new List<object>();
        foreach (XmlElement arg in method.ChildNodes.OfType<XmlElement>())
        {
            XmlElement value = arg.HasAttribute("href") ? (XmlElement)body.SelectSingleNode("*[@id='" + arg.GetAttribute("href").Substring(1) + "']") : arg;
            List<XmlElement> fields = value.ChildNodes.OfType<XmlElement>().ToList();
            args.Add(fields.Count > 0 ? (object)fields.ToDictionary(f => f.LocalName, f => f.InnerText) : value.InnerText);
        }
        string name = method.LocalName, user;
        if (name != "login" && !sessions.TryGetValue((string)args[0], out user))
            throw new Exception("User not authenticated yet, or session timed out.");
        return "<ns1:" + name + "Response xmlns:ns1=\"" + method.NamespaceURI + "\">" + invoke(name, args) + "</ns1:" + name + "Response>";
    }

    private string invoke(string name, List<object> args)
    {
        switch (name)
        {
            case "login":
                string password;
                if (!users.TryGetValue((string)args[0], out password) || password != (string)args[1])
                    throw new Exception("Invalid username or password.");
                string token = Guid.NewGuid().ToString("N");
                sessions[token] = (string)args[0];
                return "<loginReturn xsi:type=\"xsd:string\">" + token + "</loginReturn>";
            case "getProjectsNoSchemes":
                // Each project's name is its key, whereas real Jira returns the project's own
                // name.
                return array(name, "RemoteProject", projects.Select(p => new Dictionary<string, string> { { "key", p }, { "name", p } }));
            case "getIssueTypes":
                return array(name, "RemoteIssueType", issueTypes.Select((t, i) => new Dictionary<string, string> { { "id", (i + 1).ToString() }, { "name", t } }));
            case "createIssue":
                // The issue type and assignee are stored without any check, unlike Jira, which
                // rejects an issue type the project does not have.
                Dictionary<string, string> issue = (Dictionary<string, string>)args[1];
                if (!projects.Contains(issue["project"]))
                    throw new Exception("No project could be found with key '" + issue["project"] + "'.");
                if (issue["summary"].Trim() == "")
                    throw new Exception("You must specify a summary of the issue.");
                issue["key"] = issue["project"] + "-" + (Issues.Keys.Count(k => k.StartsWith(issue["project"] + "-")) + 1);
                Issues[issue["key"]] = issue;
                Comments[issue["key"]] = new List<string>();
                Console.WriteLine("Created issue " + issue["key"] + ":" + string.Concat(issue.Select(f => "\n  " + f.Key + ": " + f.Value)));
                return "<createIssueReturn xsi:type=\"beans:RemoteIssue\">" + fields(issue) + "</createIssueReturn>";
            case "addComment":
                if (!Issues.ContainsKey((string)args[1]))
                    throw new Exception("Issue " + args[1] + " does not exist.");
                string body = ((Dictionary<string, string>)args[2])["body"];
                Comments[(string)args[1]].Add(body);
                Console.WriteLine("Comment on " + args[1] + ":\n" + body);
                return "";
        }
        throw new Exception("No such operation '" + name + "'.");
    }

    private static string fields(Dictionary<string, string> fields)
    {
        return string.Concat(fields.Select(f => "<" + f.Key + " xsi:type=\"xsd:string\">" + SecurityElement.Escape(f.Value) + "</" + f.Key + ">"));
    }

    private static string array(string name, string type, IEnumerable<Dictionary<string, string>> items)
    {
        string[] elements = items.Select(i => "<item xsi:type=\"beans:" + type + "\">" + fields(i) + "</item>").ToArray();
        return "<" + name + "Return xsi:type=\"soapenc:Array\" soapenc:arrayType=\"beans:" + type + "[" + elements.Length + "]\">" + string.Concat(elements) + "</" + name + "Return>";
    }
}
