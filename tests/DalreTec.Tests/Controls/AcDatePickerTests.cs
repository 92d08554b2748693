/*
 * Tests a date picker with a calendar drop-down. A subclass exposes the popup and calendar and
 * raises the calendar's protected DateSelected by reflection. Picking a day closes the list and
 * sets the date, keeping the time of day when the picked day is the current one and dropping it
 * otherwise. Typed text is parsed back, empty text gives AcConst.NullDate, and the date-time
 * format adds a time panel below the calendar.
 */
using System.Reflection;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class AcDatePickerTests
{
	private sealed class Picker : AcDatePicker
	{
		public AcCalendar Calendar => Ui.Child<AcCalendar>(FPopup);

		public Form Popup => FPopup;

		/// <summary>Ein Klick auf einen Tag: der Kalender meldet DateSelected (MonthCalendar.OnDateSelected ist geschützt).</summary>
		public void Pick(DateTime day)
		{
			Calendar.Date = day;
			typeof(MonthCalendar).GetMethod("OnDateSelected", BindingFlags.Instance | BindingFlags.NonPublic)!
				.Invoke(Calendar, new object[] { new DateRangeEventArgs(day, day) });
		}

		public bool Press(char key)
		{
			var e = new KeyPressEventArgs(key);
			OnKeyPress(e);
			// Returns true when OnKeyPress lets the key through.
			return !e.Handled;
		}
	}

	[Fact]
	public void The_calendar_pick_sets_the_date_and_typed_text_is_read_back()
	{
		var picker = new Picker();
		using var form = Ui.Host(picker, fill: false);
		picker.Date = new DateTime(2026, 3, 4, 10, 30, 0);

		picker.DropDown();
		Assert.True(picker.DroppedDown);
		// The calendar opens on the current day without its time of day.
		Assert.Equal(new DateTime(2026, 3, 4), picker.Calendar.Date);
		// Picking another day gives midnight of that day, dropping 10:30.
		picker.Pick(new DateTime(2026, 3, 17));
		Assert.False(picker.DroppedDown);
		Assert.Equal(new DateTime(2026, 3, 17), picker.Date);
		Assert.Equal(new DateTime(2026, 3, 17).ToShortDateString(), picker.Text);

		picker.Date = new DateTime(2026, 3, 17, 8, 15, 0);
		picker.DropDown();
		// Picking the day already set keeps 8:15.
		picker.Pick(new DateTime(2026, 3, 17));
		Assert.Equal(new DateTime(2026, 3, 17, 8, 15, 0), picker.Date);

		picker.Text = new DateTime(2027, 1, 2).ToShortDateString();
		Assert.Equal(new DateTime(2027, 1, 2), picker.Date);
		picker.Text = "";
		Assert.Equal(AcConst.NullDate, picker.Date);
		// Digits pass and letters are rejected.
		Assert.True(picker.Press('1'));
		Assert.False(picker.Press('x'));

		picker.Format = AcPickFormat.pfDateTime;
		picker.Date = new DateTime(2026, 3, 4, 10, 30, 5);
		Assert.EndsWith(" 10:30:05", picker.Text);
	}

	[Fact]
	public void The_calendar_opens_whole_with_the_time_panel_below_for_a_date_time()
	{
		var picker = new Picker();
		using var form = Ui.Host(picker, fill: false);
		picker.DropDown();
		Application.DoEvents();
		// The popup is the calendar plus two pixels in each dimension.
		Assert.Equal(picker.Calendar.Size + new Size(2, 2), picker.Popup.Size);
		picker.CloseUp(false);

		picker.Format = AcPickFormat.pfDateTime;
		picker.DropDown();
		Application.DoEvents();
		// The date-time format makes the popup more than 10 pixels taller than the calendar.
		Assert.True(picker.Popup.Height > picker.Calendar.Height + 10);
	}
}
