using System;

namespace MLP
{
	/// <summary>
	/// One UBX command of the messenger protocol (a contact's personal status), from "UBX" up to
	/// and including "&lt;/Data&gt;":
	/// UBX contact length\r\n&lt;Data&gt;&lt;PSM&gt;&lt;/PSM&gt;&lt;CurrentMedia&gt;\0Music\01\0{0} - {1}\0Title\0Artist\0Album\0\0&lt;/CurrentMedia&gt;&lt;/Data&gt;
	/// where each \0 is the two characters backslash and zero.
	/// </summary>
	public class UBX
	{
		private string contact = "";
		private int code = 0;
		private bool songChange = false;
		private string song = "";
		private string artist = "";
		private bool aok = false;

		public UBX(string command)
		{
			if (command == null || !command.StartsWith("UBX ") || command.IndexOf("\r\n") < 0)
			{
				return;
			}
			string[] line = command.Substring(0, command.IndexOf("\r\n")).Split(' ');
			int start = command.IndexOf("<CurrentMedia>");
			int end = command.IndexOf("</CurrentMedia>");
			if (line.Length != 3 || !Int32.TryParse(line[2], out code) || start < 0 || end < start)
			{
				return;
			}
			contact = line[1];
			start += "<CurrentMedia>".Length;
			// Fields: application, kind, enabled, format, then the values the format places
			string[] media = command.Substring(start, end - start).Split(new string[] { "\\0" }, StringSplitOptions.None);
			if (media.Length == 1)
			{
				aok = media[0].Length == 0;
			}
			else if (media.Length >= 6)
			{
				songChange = media[1].Equals("Music") & media[2].Equals("1");
				song = media[4];
				artist = media[5];
				aok = true;
			}
		}

		public string getContact()
		{
			return contact;
		}

		public int getCode()
		{
			return code;
		}

		public bool getSongChange()
		{
			return songChange;
		}

		public string getSong()
		{
			return song;
		}

		public string getArtist()
		{
			return artist;
		}

		public bool isAOK()
		{
			return aok;
		}
	}
}
