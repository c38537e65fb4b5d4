/*
 * Turns a message entity into a Paragraph holding its text and rejects any other input with
 * ArgumentException, which the view builders catch to skip the item.
 */
using System;
using System.Windows;
using System.Windows.Documents;

using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.UI
{
    class SimpleDataViewFactory : IDataViewFactory
    {
        #region IDataViewFactory Members

        public TextElement CreateView(EntityContainer data)
        {
            if (data == null || !(data.Entity is MessageData))
                throw new ArgumentException();

            MessageData mm = (MessageData)(EntityData)data;

            return new Paragraph(new Run(mm.Text));
        }

        #endregion
    }
}
