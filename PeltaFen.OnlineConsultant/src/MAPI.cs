/*
 * Sends a mail through the system's mail client by Simple MAPI (mapi32.dll, MAPISendMail): the
 * recipients and attachments are collected first, and SendMailPopup opens the client's window
 * with the new message for the user to send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    /// Отправка письма почтовым клиентом системы (Simple MAPI).
    /// </summary>
    internal class MAPI
    {
        /// <summary>
        /// The two flags are OR-ed in SendMailPopup, so 0x1 | 0x8 gives 0x9: the mail client may
        /// show its own logon prompt and opens the message window instead of sending at once.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        /// <summary>
        /// Every recipient built in SendMailPopup gets this class, so all addresses go on the To
        /// line.
        /// </summary>
        private const int MAPI_TO = 1;
        /// <summary>
        /// Only these two results pass without an exception; any other code from MAPISendMail is
        /// thrown as an InvalidOperationException.
        /// </summary>
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        /// <summary>
        /// Both lists are filled in call order by the Add methods and read by every SendMailPopup;
        /// nothing clears them, so a second call reuses the same recipients and attachments, and
        /// duplicates are kept.
        /// </summary>
        private readonly List<string> _recipientsTo = new List<string>();
        private readonly List<string> _attachments = new List<string>();

        public void AddRecipientTo(string email)
        {
            _recipientsTo.Add(email);
        }

        public void AddAttachment(string path)
        {
            _attachments.Add(path);
        }

        /// <summary>
        /// Открывает окно нового письма почтового клиента.
        /// </summary>
        public void SendMailPopup(string subject, string body)
        {
            // Each entry records a block's pointer, struct type and element count, so the finally
            // block can release every marshalled structure and free the memory even if a later
            // step throws.
            var message = new MapiMessage { subject = subject, noteText = body };
            var allocated = new List<Tuple<IntPtr, Type, int>>();
            try
            {
                message.recips = Allocate(_recipientsTo, email => new MapiRecipDesc
                    {
                        recipClass = MAPI_TO,
                        name = email,
                        address = "SMTP:" + email
                    }, allocated);
                // The count comes from the same list Allocate walked, so it always matches the
                // array length; with no recipients the pointer is IntPtr.Zero and the count 0.
                message.recipCount = _recipientsTo.Count;

                message.files = Allocate(_attachments, path => new MapiFileDesc
                    {
                        position = -1,
                        path = path,
                        name = Path.GetFileName(path)
                    }, allocated);
                message.fileCount = _attachments.Count;

                // Both handles are zero, so no session or parent window is given; MapiMessage is a
                // class, so it is passed as a pointer to its fields laid out in declaration order.
                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                // Closing the mail window without sending is the user's choice, not a failure.
                if (result != SUCCESS_SUCCESS && result != MAPI_USER_ABORT)
                {
                    throw new InvalidOperationException(string.Format("MAPISendMail failed with error {0}.", result));
                }
            }
            finally
            {
                foreach (var block in allocated)
                {
                    // Elements sit back to back: with two recipients and size s they start at
                    // offsets 0 and s.
                    int size = Marshal.SizeOf(block.Item2);
                    for (int i = 0; i < block.Item3; i++)
                    {
                        // DestroyStructure releases the ANSI strings that StructureToPtr allocated
                        // inside each element before the block itself is freed.
                        Marshal.DestroyStructure(new IntPtr(block.Item1.ToInt64() + i * size), block.Item2);
                    }
                    Marshal.FreeHGlobal(block.Item1);
                }
            }
        }

        private static IntPtr Allocate<TItem, TDesc>(List<TItem> items, Func<TItem, TDesc> convert, List<Tuple<IntPtr, Type, int>> allocated)
        {
            // An empty list allocates nothing and records nothing, giving a zero pointer that
            // pairs with a count of 0.
            if (items.Count == 0)
            {
                return IntPtr.Zero;
            }

            int size = Marshal.SizeOf(typeof(TDesc));
            IntPtr result = Marshal.AllocHGlobal(size * items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                // false is passed because freshly allocated memory holds no earlier structure to
                // destroy.
                Marshal.StructureToPtr(convert(items[i]), new IntPtr(result.ToInt64() + i * size), false);
            }
            allocated.Add(Tuple.Create(result, typeof(TDesc), items.Count));
            return result;
        }

        [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// Sequential layout maps the fields in declaration order, so their order and types must
        /// follow the native Simple MAPI structure exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }
    }
}
