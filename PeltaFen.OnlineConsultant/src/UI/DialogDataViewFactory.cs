/*
 * Builds the view of one message of the conversation: a paragraph with the time and the sender's
 * name, then the text, where web addresses become links that open in the browser. Instance is the
 * factory of the main window's dialog view; derived factories change which data they take and how
 * the paragraph looks.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

using Evrolor.OnlineConsultant.Common;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.UI
{
    public class DialogDataViewFactory : IDataViewFactory
    {
        private static readonly Regex UriRegex = new Regex(@"(?:http|https|ftp)://[^\s<>""]+");

        static DialogDataViewFactory()
        {
            Instance = new DialogDataViewFactory();
        }

        public static IDataViewFactory Instance { get; private set; }

        /// <summary>
        /// Оформление ссылок; null - оформление по умолчанию
        /// </summary>
        public TextBlockViewParams UriParams { get; set; }

        protected virtual bool CheckData(EntityData data)
        {
            return data is MessageData;
        }

        public virtual TextElement CreateView(EntityContainer data)
        {
            var entity = (EntityData)data;
            if (!CheckData(entity))
            {
                throw new ArgumentException();
            }

            var message = (MessageData)entity;
            string name = message.Sender != null ? message.Sender.Name ?? message.Sender.Id : null;
            var paragraph = new Paragraph { Margin = new Thickness(0, 4, 0, 0) };
            paragraph.Inlines.Add(new Bold(new Run(string.Format("{0:HH:mm} {1}: ", message.Created, name))));
            paragraph.Inlines.Add(Parse(message.Text));
            return paragraph;
        }

        /// <summary>
        /// Текст с гиперссылками на месте веб-адресов
        /// </summary>
        protected Inline Parse(string text)
        {
            var span = new Span();
            if (string.IsNullOrEmpty(text))
            {
                return span;
            }

            int index = 0;
            foreach (Match match in UriRegex.Matches(text))
            {
                if (!Uri.IsWellFormedUriString(match.Value, UriKind.Absolute))
                {
                    continue;
                }

                span.Inlines.Add(new Run(text.Substring(index, match.Index - index)));
                var link = new Hyperlink(new Run(match.Value)) { NavigateUri = new Uri(match.Value) };
                if (UriParams != null)
                {
                    link.Foreground = UriParams.Foreground;
                    link.FontFamily = UriParams.FontFamily;
                    link.FontSize = UriParams.FontSize;
                    link.FontStyle = UriParams.FontStyle;
                    link.FontWeight = UriParams.FontWeight;
                }
                link.Click += Link_Click;
                span.Inlines.Add(link);
                index = match.Index + match.Length;
            }
            span.Inlines.Add(new Run(text.Substring(index)));
            return span;
        }

        private static void Link_Click(object sender, RoutedEventArgs e)
        {
            var link = ((Hyperlink)sender).NavigateUri;
            try
            {
                Tools.OpenLink(link.ToString());
            }
            catch (Exception error)
            {
                error.Data["Link"] = SafeConverterObjectToString.ToString(link);
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }
    }
}
