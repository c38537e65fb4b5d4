using System;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;

namespace PeltaFen.OnlineConsultant.Events
{
  /// <summary>
  /// Data having been raised along with update event
  /// </summary>
  [DataContract]
  class UpdateCompletedEventArgs: SerializableEventArgs
  {
    /// <summary>
    /// Empty constructor for DataContract Serializer
    /// </summary>
    public UpdateCompletedEventArgs()
      : base()
    {
    }
    /// <summary>
    /// Creates new instance of <see cref="PeltaFen.OnlineConsultant.Events.UpdateCompletedEventArgs"/>
    /// </summary>
    /// <param name="success">Result of operation</param>
    public UpdateCompletedEventArgs(bool success)
      : base()
    {
      // Only false sets IsCanceled. A successful result leaves both IsCanceled and Error at their
      // defaults.
      IsCanceled = !success;
    }
    /// <summary>
    /// Creates new instance of <see cref="PeltaFen.OnlineConsultant.Events.UpdateCompletedEventArgs"/>
    /// </summary>
    /// <param name="exception">Exception caused downloading error</param>
    public UpdateCompletedEventArgs(Exception exception)
      : base()
    {
      // An error result leaves IsCanceled false, so handlers must check Error separately from
      // cancellation.
      Error = exception;
    }

    /// <summary>
    /// Indicates that last updating operation was canceled by user
    /// </summary>
    [DataMember]
    public bool IsCanceled { get; private set; }

    /// <summary>
    /// Indicates that last updating operation resulted by error
    /// </summary>
    [DataMember]
    public Exception Error { get; private set; }
  }
}
