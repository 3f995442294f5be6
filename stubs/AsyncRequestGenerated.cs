// Stand-in for the async requests of Fenlalio.CommonLibrary.Entities.Common, held in memory by id.
namespace Fenlalio.CommonLibrary.Entities.Common
{
    using System.Collections.Generic;

    public enum AsyncRequestStateEnum
    {
        Pending,
        Successful
    }

    public class AsyncRequestGenerated
    {
        public long Id { get; set; }

        public long EntityIdentifier { get; set; }

        public AsyncRequestStateEnum State { get; set; }

        /// <summary>
        /// Keeps copies, as a database would, so that a change counts only once saved.
        /// </summary>
        public static class Repository
        {
            private static readonly Dictionary<long, AsyncRequestGenerated> Requests = new Dictionary<long, AsyncRequestGenerated>();

            public static AsyncRequestGenerated GetById(long id)
            {
                return Requests.TryGetValue(id, out var request) ? (AsyncRequestGenerated)request.MemberwiseClone() : null;
            }

            /// <summary>
            /// A new request (Id 0) is given the next free id.
            /// </summary>
            public static void Save(AsyncRequestGenerated request)
            {
                if (request.Id == 0)
                {
                    request.Id = Requests.Count + 1;
                }

                Requests[request.Id] = (AsyncRequestGenerated)request.MemberwiseClone();
            }
        }
    }
}
