/*
 * Describes Jira's SOAP interface for the framework's SOAP client. Each method sends one RPC call
 * through Invoke and casts the first returned value, and the four classes are the beans serialized
 * as arguments and results. JiraSoapClient sets Url before the first call and passes the token
 * from login as in0 to every later call.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace outlook2jira
{
    /// <summary>
    /// Proxy of Jira's SOAP service jirasoapservice-v2 (RPC/encoded), for the calls the add-in makes.
    /// </summary>
    [WebServiceBinding(Name = "jirasoapservice-v2SoapBinding", Namespace = JiraSoapServiceService.Rpc)]
    public class JiraSoapServiceService : SoapHttpClientProtocol
    {
        internal const string Rpc = "http://soap.rpc.jira.atlassian.com";
        internal const string Beans = "http://beans.soap.rpc.jira.atlassian.com";

        /// <summary>
        /// The empty action gives an empty SOAPAction header. The parameter names in0, in1 and in2
        /// become the element names of the call's arguments.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = Rpc, ResponseNamespace = Rpc)]
        public string login(string in0, string in1)
        {
            // Invoke returns the out values with the return value first, so [0] is the session
            // token.
            return (string)Invoke("login", new object[] { in0, in1 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Rpc, ResponseNamespace = Rpc)]
        public RemoteProject[] getProjectsNoSchemes(string in0)
        {
            return (RemoteProject[])Invoke("getProjectsNoSchemes", new object[] { in0 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Rpc, ResponseNamespace = Rpc)]
        public RemoteIssueType[] getIssueTypes(string in0)
        {
            return (RemoteIssueType[])Invoke("getIssueTypes", new object[] { in0 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Rpc, ResponseNamespace = Rpc)]
        public RemoteIssue createIssue(string in0, RemoteIssue in1)
        {
            return (RemoteIssue)Invoke("createIssue", new object[] { in0, in1 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Rpc, ResponseNamespace = Rpc)]
        public void addComment(string in0, string in1, RemoteComment in2)
        {
            Invoke("addComment", new object[] { in0, in1, in2 });
        }
    }

    [SoapType(Namespace = JiraSoapServiceService.Beans)]
    public class RemoteProject
    {
        public string key;
        public string name;
    }

    [SoapType(Namespace = JiraSoapServiceService.Beans)]
    public class RemoteIssueType
    {
        public string id;
        public string name;
    }

    [SoapType(Namespace = JiraSoapServiceService.Beans)]
    public class RemoteIssue
    {
        /// <summary>
        /// The key is left empty when an issue is created; the server fills it in, and createIssue
        /// reads it from the returned issue.
        /// </summary>
        public string key;
        public string project;
        /// <summary>
        /// This holds the issue type's id, not its name.
        /// </summary>
        public string type;
        public string summary;
        public string description;
        public string assignee;
    }

    [SoapType(Namespace = JiraSoapServiceService.Beans)]
    public class RemoteComment
    {
        public string body;
    }
}
