/*
 * Drives ContactsChooseObserver against the chooser stub, which reads each pick from standard
 * input on the dispatcher thread. The test class is itself the callback that gets the picked
 * contact. Picked waits up to five seconds for onContactPicked, then replaces the completion
 * source so that a later pick can be awaited.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using bambino.common.app;
using Xunit;

namespace CSPlatform.Tests
{
    public class ContactsChooseObserverTests : IContactPickerCallback
    {
        private readonly ContactsChooseObserver m_observer = new ContactsChooseObserver();
        private TaskCompletionSource<Contact> m_picked = new TaskCompletionSource<Contact>();

        void IContactPickerCallback.onContactPicked(Contact contact)
        {
            m_picked.SetResult(contact);
        }

        private Contact Picked()
        {
            Assert.True(m_picked.Task.Wait(5000));
            Contact contact = m_picked.Task.Result;
            m_picked = new TaskCompletionSource<Contact>();
            return contact;
        }

        [Fact]
        public void TheCallbackGetsTheChosenNumberAndName()
        {
            // The stub splits the line at its first comma into the display name and the phone
            // number.
            Console.SetIn(new StringReader("Dana Levi,054-1234567\n"));
            Assert.True(m_observer.pick_contact(this));
            Contact contact = Picked();
            Assert.Equal("054-1234567", contact.getPhoneNumber());
            Assert.Equal("Dana Levi", contact.getDisplayName());
        }

        [Fact]
        public void OneRequestAtATimeAndACancelPicksNothing()
        {
            Console.SetIn(new StringReader("A,1\n\nB,2\n"));
            ManualResetEventSlim hold = new ManualResetEventSlim();
            // Blocking the dispatcher keeps the first pick pending, so the second request and open
            // arrive while it is unanswered and are refused.
            Deployment.Current.Dispatcher.BeginInvoke(() => hold.Wait(5000));
            try
            {
                Assert.True(m_observer.pick_contact(this));
                Assert.False(m_observer.pick_contact(this));
                Assert.False(m_observer.open());
            }
            finally
            {
                hold.Set();
            }
            Assert.Equal("1", Picked().getPhoneNumber());

            Assert.True(m_observer.pick_contact(this));
            ManualResetEventSlim cancelled = new ManualResetEventSlim();
            // The empty second input line is a cancel. Waiting for this action on the dispatcher
            // lets the cancel be handled first, and the callback must not have been called.
            Deployment.Current.Dispatcher.BeginInvoke(cancelled.Set);
            Assert.True(cancelled.Wait(5000));
            Assert.False(m_picked.Task.IsCompleted);
            // After a cancel a new request is accepted, and it reads the third line.
            Assert.True(m_observer.pick_contact(this));
            Assert.Equal("2", Picked().getPhoneNumber());
        }
    }
}
