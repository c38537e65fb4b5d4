using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Data
{
  #region Composing message

  /// <summary>
  /// Data of composing chat message for internal use.
  /// </summary>
  public class ComposingMessageData : MessageData
  {
    #region [  Constructors  ]

    public ComposingMessageData()
      : base()
    { }

    #endregion [  Constructors  ]

    #region [  Members  ]

    /// <summary>
    /// A new instance starts in the Composing state, since it stands for a typing indicator.
    /// </summary>
    private ChatStateType _State = (ChatStateType.Composing);

    /// <summary>
    /// Gets or sets information about chat activity in this chat session.
    /// </summary>
    public ChatStateType State
    {
      get { return _State; }
      set
      {
        // Assigning the current value raises no change events. Otherwise PropertyChanging fires
        // before the field is written and PropertyChanged after.
        if (value == _State) { return; }
        RaisePropertyChangingEvent("State");
        _State = value;
        RaisePropertyChangedEvent("State");
      }
    }

    #endregion [  Members  ]
  }

  #endregion Composing message
}
