/*
 * WPF value converters that turn visitor and chat data into display values for bindings. They map
 * visitor status codes to icons or localized labels, presence durations to short minute or hour
 * text, and a visitor's page to a text block. They also turn chat messages into text blocks with
 * clickable links, and connection or authorization states into flags. Every converter works one
 * way only, and each ConvertBack throws NotSupportedException. Only the message converter keeps
 * state: a regex and two styles. Its link handler reports failures through tracing and a message
 * box.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Windows.Documents;
using System.Text.RegularExpressions;

using Evrolor.OnlineConsultant.Common;

using PeltaFen.OnlineConsultant.Db.Model;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Converters
{
	/// <summary>
	/// Maps a visitor status code to a new Image on each call, built from a relative resource path
	/// and shown at natural size; unknown statuses give null, so nothing is shown.
	/// </summary>
	[ValueConversion(typeof(int), typeof(System.Windows.Controls.Image))]
	class VisitorStatusConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			// The unboxing cast throws if value is null or a boxed type other than int, such as
			// long.
			int status = (int) value;
			string source;
			switch( (VisitorStatusType) status )
			{
				case VisitorStatusType.Dialogue:
					source = "/Resources/Themes/General/Images/visitor_state_dialog.png";
					break;

				case VisitorStatusType.InvitedToDialogue:
					source = "/Resources/Themes/General/Images/visitor_state_dialog_invitation.png";
					break;

				case VisitorStatusType.RequestedDialogue:
					source = "/Resources/Themes/General/Images/visitor_state_dialog_requested.png";
					break;

				case VisitorStatusType.View:
					source = "/Resources/Themes/General/Images/visitor_state_view.png";
					break;

				case VisitorStatusType.DialogueCancelled:
					source = "/Resources/Themes/General/Images/visitor_state_dialog_cancelled.png";
					break;

				default:
					source = null;
					break;
			}
			object result;
			if( !string.IsNullOrEmpty( source ) )
			{
				result = new System.Windows.Controls.Image
					{
						Source = new BitmapImage( new Uri( source, UriKind.Relative ) ),
						Stretch = Stretch.None
					};
			}
			else
			{
				result = null;
			}
			return result;
		}
		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Same status mapping as the icon converter, but returns localized strings from the
	/// application resources; unknown statuses give null.
	/// </summary>
	[ValueConversion(typeof(int), typeof(string))]
	class VisitorStatusToStringConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			int status = (int) value;
			switch( (VisitorStatusType) status )
			{
				case VisitorStatusType.Dialogue:			return global::PeltaFen.OnlineConsultant.Properties.Resources.VisitorStatusType_Dialogue;
				case VisitorStatusType.InvitedToDialogue:	return global::PeltaFen.OnlineConsultant.Properties.Resources.VisitorStatusType_InvitedToDialogue;
				case VisitorStatusType.RequestedDialogue:	return global::PeltaFen.OnlineConsultant.Properties.Resources.VisitorStatusType_RequestedDialogue;
				case VisitorStatusType.View:				return global::PeltaFen.OnlineConsultant.Properties.Resources.VisitorStatusType_View;
				case VisitorStatusType.DialogueCancelled:	return global::PeltaFen.OnlineConsultant.Properties.Resources.VisitorStatusType_DialogueCancelled;
				default:									return null;
			}
		}
		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}

	[ValueConversion(typeof(int), typeof(String))]
	class VisitorPresenceTimeConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			// Only a boxed long is accepted, so an int (as the attribute suggests) yields null.
			// The value is treated as seconds: 45 gives "< 1" minutes, 150 gives 2 minutes, 7300
			// gives 2 hours.
			if( value == null || !( value is long ) ) return null;

			long seconds = (long) value;

			// Integer division truncates, so 3599 seconds shows 59 minutes and 7199 seconds shows
			// 1 hour; negative values fall into the "< 1" branch.
			if( seconds < 60 )
				return string.Format( "< 1 {0}", Properties.Resources.UI_TimeShortDescription_Minutes );
			else if( 60 <= seconds && seconds < 3600 )
				return string.Format( "{0} {1}", seconds / 60, Properties.Resources.UI_TimeShortDescription_Minutes );
			else
				return string.Format( "{0} {1}", seconds / 3600, Properties.Resources.UI_TimeShortDescription_Hours );
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}

	[ValueConversion(typeof(Visitor), typeof(String))]
	class VisitorsPageNameConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			if( !( value is Visitor ) ) return null;

			Visitor visitor = (Visitor) value;
			string pageName = visitor.PageName;
			// Without a page name, the URI's part before the first '?' is shown, so
			// "/catalog/item?id=5" becomes "/catalog/item".
			if( string.IsNullOrEmpty( pageName ) )
			{
				try
				{
					string[] s = visitor.PageUri.Split( new char[] { '?' } );
					if( s.Length > 0 )
						pageName = s[0];
				}
				catch
				{
					// Reached when PageUri is null and Split throws; pageName then gets that same
					// null.
					pageName = visitor.PageUri;
				}
			}

			// The same text is set as the tooltip so it can be read in full on hover.
			return new System.Windows.Controls.TextBlock
				{
					Text = pageName,
					ToolTip = pageName
				};
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}

	#region Messages

	/// <summary>
	/// Renders a message object as a TextBlock whose plain parts are Runs with TextStyle and whose
	/// http, https or ftp addresses become clickable Hyperlinks with UriStyle.
	/// </summary>
	[ValueConversion( typeof( string ), typeof( UIElement ) )]
	class MessageTextConverter : IValueConverter
	{
		/// <summary>
		/// Matches from an http, https or ftp scheme through authority, path, query and fragment;
		/// the character classes exclude reserved delimiters but not whitespace, so a match can run
		/// past a space.
		/// </summary>
		readonly Regex regex_helper = new Regex( @"(?:http|https|ftp):(//([^:?#\[@!\$&'\(\)\*\+,;=]*))?([^:?#\[@!\$&'\(\)\*\+,;=]*)(\?([^:?#\[@!\$'\(\)\*,;\]]*))?(#(.*))?" );

		#region Style Property

		private Style _text_style;
		public Style TextStyle
		{
			get { return _text_style; }
			set { _text_style = value; }
		}

		private Style _url_style;
		public Style UriStyle
		{
			get { return _url_style; }
			set { _url_style = value; }
		}

		#endregion

		#region IValueConverter Members

		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			if( value == null ) return null;

			TextBlock text = new TextBlock();
			text.Padding = new Thickness( 0 );

			// A null text yields an empty TextBlock, while an empty text yields one empty Run with
			// TextStyle.
			string s = GetString( value, culture );
			if( s == null ) return text;

			if( s == String.Empty )
			{
				text.Inlines.Add( new Run( String.Empty ) { Style = TextStyle } );
				return text;
			}
			int index = 0;

			for( Match match = regex_helper.Match( s, index ); match.Success; match = regex_helper.Match( s, index ) )
			{
				Inline inline;
				if( match.Index > index )
				{
					inline = new Run( s.Substring( index, match.Index - index ) ) { Style = TextStyle };
					text.Inlines.Add( inline );
				}
				// A matched span that is not a well-formed absolute URI, such as one that ran
				// across a space, is shown as plain text instead of a link.
				if( Uri.IsWellFormedUriString( match.Value, UriKind.Absolute ) )
				{
					inline = new Hyperlink( new Run( match.Value ) ) { NavigateUri = new Uri( match.Value ), Style = UriStyle };
					( (Hyperlink) inline ).Click += new RoutedEventHandler( Link_Click );
				}
				else
				{
					inline = new Run( match.Value ) { Style = TextStyle };
				}
				text.Inlines.Add( inline );

				index = match.Index + match.Length;
			}
			// Text after the last match, or the whole string if nothing matched, becomes a final
			// plain Run.
			if( index < s.Length )
			{
				Inline inline = new Run( s.Substring( index, s.Length - index ) ) { Style = TextStyle };
				text.Inlines.Add( inline );
			}

			return text;
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Opens the clicked hyperlink's address through Tools.OpenLink. Any failure, including in
		/// the cast or the NavigateUri read, is traced as an error with the link attached to the
		/// error data and shown in a message box; link is still null if the failure comes before it
		/// is read.
		/// </summary>
		private void Link_Click( object sender, RoutedEventArgs e )
		{
			string link = null;

			try
			{
				link = ( (Hyperlink) sender ).NavigateUri.ToString();

				Tools.OpenLink( link );
			}
			catch( Exception error )
			{
				error.Data[ "Link" ] = SafeConverterObjectToString.ToString( link );
				EventTracer.TraceData( TraceEventType.Error, 0, error );

				string message = string.Format( Properties.Resources.Message_TroublesWithLinkOpening, link, error.Message );
				Tools.ShowMessage( message, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Error );
			}
		}

		/// <summary>
		/// Chooses display text by runtime type: presence, redirect and end-of-dialog data get
		/// localized system texts, any MessageData gives its Text, and anything else its ToString.
		/// The exact-type tests run first, so those three types get their own texts even if they
		/// also derive from MessageData, while their subclasses fall through to the later tests.
		/// </summary>
		private string GetString( object value, CultureInfo culture )
		{
			if( value == null ) return string.Empty;

			Type type = value.GetType();
			string s = value.ToString();

			if( type == typeof( PresenceData ) )
			{
				s = string.Format( Properties.Resources.Message_StatusChange, GetPresenceState( ( (PresenceData) value ).State, culture ) );
			}
			else if( type == typeof( RedirectDialogData ) )
			{
				s = GetRedirectDialogMessage( ( (RedirectDialogData) value ), culture );
			}
			else if( type == typeof( EndDialogNotificationData ) )
			{
				s = Properties.Resources.Message_ClientCompleteDialog;
			}
			else if( value is MessageData )
			{
				s = ( (MessageData) value ).Text;
			}

			return s;
		}

		/// <summary>
		/// Presence values not listed here use the default text.
		/// </summary>
		private string GetPresenceState( ContactPresenceType state, CultureInfo culture )
		{
			switch( state )
			{
				case ContactPresenceType.Unavailable:
					return Properties.Resources.Message_ContactPresenceType_Unavailable;
				case ContactPresenceType.Away:
					return Properties.Resources.Message_ContactPresenceType_Away;
				case ContactPresenceType.Available:
					return Properties.Resources.Message_ContactPresenceType_Available;
				default:
					return Properties.Resources.Message_ContactPresenceType_Default;
			}
		}

		/// <summary>
		/// Result and Direction together choose the text: by the resource names, Unknown is a
		/// request, Ok a confirmation and Error an abandonment. Only the incoming request shows
		/// Comment, while the outgoing request and confirmation show Contact.Name. Other results
		/// give an empty string, which Convert renders as one empty Run.
		/// </summary>
		private string GetRedirectDialogMessage( RedirectDialogData data, CultureInfo culture )
		{
			switch( data.Result )
			{
				case CommandResultType.Unknown:
					if( data.Direction == DirectionType.Incoming )
						return string.Format( Properties.Resources.Message_RedirectDialog_RequestRedirectIncomingDialog, data.Comment );
					else
						return string.Format( Properties.Resources.Message_RedirectDialog_RequestRedirectOutgoingDialog, data.Contact.Name );

				case CommandResultType.Ok:
					if( data.Direction == DirectionType.Incoming )
						return Properties.Resources.Message_RedirectDialog_ConfirmRedirectIncomingDialog;
					else
						return string.Format( Properties.Resources.Message_RedirectDialog_ConfirmRedirectOutgoingDialog, data.Contact.Name );

				case CommandResultType.Error:
					if( data.Direction == DirectionType.Incoming )
						return Properties.Resources.Message_RedirectDialog_AbandonRedirectIncomingDialog;
					else
						return Properties.Resources.Message_RedirectDialog_AbandonRedirectOutgoingDialog;

				default:
					return string.Empty;
			}
		}

		#endregion
	}

	#endregion

	#region Business Model

	[ValueConversion( typeof( ConnectionStateType ), typeof( bool ) )]
	class ServerConnectionConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			// The cast only checks the bound value's type and throws for null or another type; the
			// result comes from ComManager.Instance's current connection state.
			ConnectionStateType state = (ConnectionStateType) value;

			return ComManager.Instance.ConnectionState == ConnectionStateType.Connected;
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}

	[ValueConversion( typeof( AuthorizationStateType ), typeof( bool ) )]
	class ServerAuthorizationConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			// As with the connection converter, the bound value is only cast, and true means the
			// shared manager currently reports Authorized.
			AuthorizationStateType state = (AuthorizationStateType) value;

			return ComManager.Instance.AuthorizationState == AuthorizationStateType.Authorized;
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}

	#endregion
}
