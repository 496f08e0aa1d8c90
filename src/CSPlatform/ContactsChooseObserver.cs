/*
 * Shows the system phone number chooser from a phone page and passes the chosen contact to a
 * caller's callback. open shows it with no callback, pick_contact with one, and both return false
 * while a request is pending. The completion handler builds a Contact only for an OK result with a
 * callback set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using bambino.common.app;

namespace CSPlatform
{
	public class ContactsChooseObserver : PhoneApplicationPage
	{

		/// <summary>
		/// Each page has its own task, so a result reaches only the page that asked for it.
		/// </summary>
		private readonly PhoneNumberChooserTask m_contacts = new PhoneNumberChooserTask();

		/// <summary>
		/// Cleared on every completion result, so the next open or pick_contact can show the
		/// chooser again.
		/// </summary>
		private volatile bool m_pendingRequest;
		private IContactPickerCallback m_callback;

		public ContactsChooseObserver()
		{
			m_contacts.Completed += new EventHandler<PhoneNumberResult>(OnPhoneNumberResult);
		}

		private void OnPhoneNumberResult(object sender, PhoneNumberResult result)
		{
			// A cancelled or failed choice picks no contact.
			if (m_callback != null && result.TaskResult == TaskResult.OK)
			{
				Contact c = new Contact();
				c.setPhoneNumber( result.PhoneNumber);
				c.setDisplayName(result.DisplayName);
				m_callback.onContactPicked( c );
				m_callback = null;
			}
			m_pendingRequest = false;
		}

		public bool open()
		{
			if (m_pendingRequest)
			{
				return false;
			}
			m_pendingRequest = true;
			m_callback = null;
			m_contacts.Show();
			return true;
		}

		public bool pick_contact(IContactPickerCallback callback)
		{
			if (m_pendingRequest)
			{
				return false;
			}
			m_pendingRequest = true;
			m_callback = callback;
			m_contacts.Show();
			return true;
		}
	}
}
