// Stand-in for the Facebook SDK's result interfaces (Facebook.Unity.IResult and the kinds of
// result that its callbacks receive); one result class carries every kind.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public interface IAppLinkResult : IResult { }

    public interface IAppInviteResult : IResult { }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    internal sealed class Result : ILoginResult, IGraphResult, IAppLinkResult, IAppInviteResult, IAppRequestResult, IShareResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public IEnumerable<string> To { get; set; } = new string[0];
        public string PostId { get; set; }
    }
}
