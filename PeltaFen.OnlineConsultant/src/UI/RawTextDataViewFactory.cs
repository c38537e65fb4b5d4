/*
 * Turns a chat message entity into a WPF paragraph for the conversation view. CreateView first
 * rejects anything that is not exactly a MessageData. BuildCommonView then makes a zero-padding,
 * left-aligned paragraph styled from TextParams and hands back its inline collection, and
 * BuildTextView adds the parsed message text to it. TextParams is the only state shared between
 * calls and is read on each CreateView, so changing it affects only views built afterwards.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EntityContainer = PeltaFen.OnlineConsultant.Data.EntityContainer;
using MessageData = PeltaFen.OnlineConsultant.Communication.Data.MessageData;
using EntityData = PeltaFen.OnlineConsultant.Communication.Data.EntityData;
using VisitorData = PeltaFen.OnlineConsultant.Communication.Data.VisitorData;
using System.Globalization;
using System.Threading;
using System.Runtime.CompilerServices;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.UI
{
    internal class RawTextDataViewFactory : DialogDataViewFactory, IDataViewFactory
    {
        private TextBlockViewParams textParams;
        public TextBlockViewParams TextParams
        {
            get
            {
                return this.textParams;
            }
            set
            {
                this.textParams = value;
            }
        }
        public RawTextDataViewFactory()
        {
            // Starts unstyled: while TextParams stays null, Init skips styling and paragraphs keep
            // their inherited font and colour.
            this.TextParams = null;
        }

        protected override bool CheckData(EntityData data)
        {
            bool flag = data != null;
            // The type comparison is exact, so a subclass of MessageData is rejected just like any
            // other entity type.
            if (flag)
            {
                Type type = (data).GetType();
                flag = (type == typeof(MessageData));
            }
            return flag;
        }
        private System.Windows.Documents.Paragraph Init(System.Windows.Documents.Paragraph block, TextBlockViewParams settings)
        {
            // Only foreground, font family, size and style are copied; other properties such as
            // font weight stay inherited.
            if (settings != null)
            {
                block.Foreground = settings.Foreground;
                block.FontFamily = settings.FontFamily;
                block.FontSize = settings.FontSize;
                block.FontStyle = settings.FontStyle;
            }
            return block;
        }
        private System.Windows.Documents.Block BuildCommonView(EntityContainer data, out InlineCollection textContainer)
        {
            CultureInfo currentUICulture = Thread.CurrentThread.CurrentUICulture;
            EntityData entityData = (EntityData)data;
            Paragraph paragraph = new Paragraph
            {
                Padding = new Thickness(0.0),
                Margin = new Thickness(0.0),
                TextAlignment = System.Windows.TextAlignment.Left
            };
            this.Init(paragraph, this.TextParams);
            // Exposing the inlines through the out parameter lets the text step append into this
            // same paragraph without casting the returned Block back to a Paragraph.
            textContainer = paragraph.Inlines;
            return paragraph;
        }
        private void BuildTextView(MessageData data, InlineCollection textContainer)
        {
            textContainer.Add(this.Parse(data.Text));
        }
        public override TextElement CreateView(EntityContainer data)
        {
            EntityData entityData = (EntityData)data;
            if (!this.CheckData(entityData))
            {
                // A null entity or any entity that is not exactly a MessageData fails here, before
                // any paragraph is built.
                throw new ArgumentException();
            }
            InlineCollection textContainer;
            Block result = this.BuildCommonView(data, out textContainer);
            this.BuildTextView((MessageData)entityData, textContainer);
            return result;
        }
    }
}
