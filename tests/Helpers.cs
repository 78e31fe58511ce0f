using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Every test drives Windows Forms on its own thread, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JigSawedME_2.Tests
{
	/// <summary>
	/// Reaches the program's private parts and answers its modal dialogs the way a user would.
	/// </summary>
	static class Helpers
	{
		const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		static FieldInfo Field(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, Members);
				if (field != null)
					return field;
			}
			throw new MissingFieldException(name);
		}

		public static T Get<T>(object target, string name)
		{
			return (T) Field(target.GetType(), name).GetValue(target);
		}

		public static void Set(object target, string name, object value)
		{
			Field(target.GetType(), name).SetValue(target, value);
		}

		public static object Call(object target, string name, params object[] args)
		{
			try
			{
				return target.GetType().GetMethod(name, Members).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jigsaw-" + Guid.NewGuid())).FullName;
		}

		/// <summary>A shown main window that keeps its settings file in configFolder.</summary>
		public static AppForm NewForm(string configFolder = null)
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configFolder ?? NewFolder());
			AppForm form = new AppForm();
			form.Show();
			return form;
		}

		public static void SetOptions(AppForm form, Func<PuzzleOptions, PuzzleOptions> change)
		{
			Set(form, "m_PuzzleOptions", change(Get<PuzzleOptions>(form, "m_PuzzleOptions")));
		}

		public static string MakeImage(int width, int height)
		{
			string path = Path.Combine(NewFolder(), "picture.png");
			using (Bitmap bmp = new Bitmap(width, height))
			{
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++)
						bmp.SetPixel(x, y, Color.FromArgb(x * 255 / width, y * 255 / height, 128));
				bmp.Save(path, ImageFormat.Png);
			}
			return path;
		}

		/// <summary>Runs call and hands each form of the named type that opens during it to answer.</summary>
		public static void WhileModal(string formType, Action call, Action<Form> answer)
		{
			List<Form> seen = Application.OpenForms.Cast<Form>().ToList();
			using (Timer timer = new Timer())
			{
				timer.Interval = 100;
				timer.Tick += delegate
				{
					foreach (Form dialog in Application.OpenForms.Cast<Form>()
						.Where(f => !seen.Contains(f) && f.Visible && f.GetType().Name == formType).ToList())
					{
						seen.Add(dialog);
						answer(dialog);
					}
				};
				timer.Start();
				call();
			}
		}

		/// <summary>The texts of the message boxes that call shows, one a line, or null when it shows none.</summary>
		public static string MessageOf(Action call)
		{
			List<string> texts = new List<string>();
			WhileModal("MessageBoxForm", call, box => { texts.Add(Get<string>(box, "msgbox_text")); box.Close(); });
			return texts.Count == 0 ? null : string.Join("\n", texts);
		}

		/// <summary>Clicks the menu item and answers the file dialog it opens with path.</summary>
		public static void ClickWithFile(AppForm form, string menuItem, string dialogName, string path)
		{
			FileDialog dialog = Get<FileDialog>(form, dialogName);
			// Mono's dialog makes thumbnails of the pictures in the folder it opens on a thread that
			// waits for this one, so it opens in an empty folder here.
			dialog.InitialDirectory = NewFolder();
			WhileModal("DialogForm", () => Click(form, menuItem), shown =>
			{
				Get<ComboBox>(dialog, "fileNameComboBox").Text = path;
				Get<Button>(dialog, "openSaveButton").PerformClick();
			});
		}

		public static void Click(AppForm form, string menuItem)
		{
			Get<MenuItem>(form, menuItem).PerformClick();
		}

		public static Puzzle OpenImage(AppForm form, string path)
		{
			ClickWithFile(form, "menuItemOpenImage", "OpenFileDlgImage", path);
			return Get<Puzzle>(form, "m_Puzzle");
		}

		public static List<Group> Groups(AppForm form)
		{
			return Get<ArrayList>(Get<Puzzle>(form, "m_Puzzle"), "m_Groups").Cast<Group>().ToList();
		}

		/// <summary>Where the group sits in the solved picture.</summary>
		public static Point Base(Group group)
		{
			return Get<Rectangle>(group, "m_rcBaseLocation").Location;
		}

		static void Mouse(AppForm form, string handler, Point at)
		{
			Call(form, handler, new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
		}

		/// <summary>Presses the mouse on a visible pixel of group and releases it with the group's corner at to.</summary>
		public static void Drag(AppForm form, Group group, Point to)
		{
			List<Group> above = Groups(form).TakeWhile(g => g != group).ToList();
			Rectangle rc = group.GetLocationRectangle();
			Point grab = Enumerable.Range(0, rc.Width * rc.Height)
				.Select(i => new Point(rc.X + i % rc.Width, rc.Y + i / rc.Width))
				.First(p => group.IsPointInGroup(p.X, p.Y) && !above.Any(g => g.IsPointInGroup(p.X, p.Y)));
			Point drop = new Point(grab.X + to.X - rc.X, grab.Y + to.Y - rc.Y);

			Mouse(form, "OnMouseDown", grab);
			Mouse(form, "OnMouseMove", drop);
			Mouse(form, "OnMouseUp", drop);
		}

		/// <summary>Cuts a two-piece puzzle and sets its left piece where it fits, its right one in the far corner.</summary>
		public static Group[] TwoPieces(AppForm form)
		{
			SetOptions(form, o => { o.TargetPieces = 2; return o; });
			OpenImage(form, MakeImage(300, 150));
			Group[] pieces = Groups(form).OrderBy(g => Base(g).X).ToArray();
			Rectangle client = form.ClientRectangle;
			pieces[0].MoveTo(Base(pieces[0]).X, Base(pieces[0]).Y);
			pieces[1].MoveTo(client.Width - pieces[1].Width, client.Height - pieces[1].Height);
			return pieces;
		}
	}
}
