using System;

namespace PeltaFen.OnlineConsultant.Communication.Data.Converters
{
    /// <summary>
    /// Предоставляет методы конвертации типов.
    /// </summary>
    public static class TypeConverter
    {
        /// <summary>
        /// Преобразует значение, в значение типа <see cref="VisitorStatusType"/>.
        /// </summary>
        /// <param name="value">Значение в виде строки.</param>
        /// <exception cref="FormatException">В параметре <paramref name="value"/> не содержится значения типа <see cref="VisitorStatusType"/>.</exception>
        public static VisitorStatusType ToVisitorStatus(string value)
        {
            // Null and empty input are rejected with the same exception as unknown text.
            if (string.IsNullOrEmpty(value))
            {
                throw new FormatException();
            }
            // Matching ignores case. For example, "Dialogue" and "DIALOGUE" both give Dialogue.
            switch (value.ToLower())
            {
                case "view":
                    return VisitorStatusType.View;
                case "requesteddialogue":
                    return VisitorStatusType.RequestedDialogue;
                case "invitedtodialogue":
                    return VisitorStatusType.InvitedToDialogue;
                case "dialoguecancelled":
                    return VisitorStatusType.DialogueCancelled;
                case "dialogue":
                    return VisitorStatusType.Dialogue;
                default:
                    // Any text not listed above is rejected rather than mapped to a default
                    // status.
                    throw new FormatException();
            }
        }
    }
}
