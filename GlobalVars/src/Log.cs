/*
 * Log collects messages with a type and an order number in a buffer. WriteLogsAndClearBuffer
 * flushes them as one info entry and one error entry. WriteLog writes a single message at once,
 * optionally adding a separator line or showing a message box. Setting MehetANaplozas to false
 * drops info and warning messages, but not errors. Before writing, each instance sets the shared
 * L4NWrapper.LogFilePath to its own path, and failures while writing are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace GlobalVars
{
	public class Log
	{
		public enum MsgTyp
		{
			info = 0,
			warn = 1,
			error = 2,
			character = 3
		}

		/// <summary>
		/// Items hold text, type and order. Distinct compares all three, so the same text with a
		/// different order stays twice.
		/// </summary>
		private List<Tuple<string, MsgTyp, int>> _buffer;
		private string _logFilePath;
		
		public bool serviceMode = false;
		public bool MehetANaplozas = true;

		public Log(string LogFilePath = "")
		{
			_logFilePath = LogFilePath;
			_buffer = new List<Tuple<string, MsgTyp, int>>();
		}

		public void AddLog (string aMsg, int order = 0)
		{
			if (MehetANaplozas)
			{
					_buffer.Add(new Tuple<string, MsgTyp, int>(aMsg, MsgTyp.info, order));
			}
		}
		/// <summary>
		/// Buffered even when MehetANaplozas is false.
		/// </summary>
		public void AddError(string aMsg, int order = 0)
		{
				_buffer.Add(new Tuple<string, MsgTyp, int>(aMsg, MsgTyp.error, order));
		}

		public void AddWarning(string aMsg, int order = 0)
		{
			if (MehetANaplozas)
			{
					_buffer.Add(new Tuple<string, MsgTyp, int>(aMsg, MsgTyp.warn, order));
			}
		}

		public void Add(string aMsg, MsgTyp msgType, int order = 0)
		{
			if (MehetANaplozas)
			{
					_buffer.Add(new Tuple<string, MsgTyp, int>(aMsg, msgType, order));
			}
		}

		public void WriteLog(string aMsg)
		{
			WriteLog(aMsg, MsgTyp.info, false, '\0');
		}

		public void WriteLog(string aMsg, char separatorlinechar)
		{
			WriteLog(aMsg, MsgTyp.info, false, separatorlinechar);
		}

		public void WriteLog(string aMsg, MsgTyp msgType)
		{
			WriteLog(aMsg, msgType, false, '\0');
		}

		public void WriteLog(string aMsg, MsgTyp msgType, char separatorlinechar)
		{
			WriteLog(aMsg, msgType, false, separatorlinechar);
		}

		public void WriteLog(string aMsg, MsgTyp msgType, bool showmsg)
		{
			WriteLog(aMsg, msgType, showmsg, '\0');
		}

		public void WriteLog(string aMsg, MsgTyp msgType, bool showmsg, char separatorlinechar)
		{
			L4NWrapper.LogFilePath = _logFilePath;

			try
			{
				// Empty text writes nothing and shows no box.
				if (aMsg == string.Empty)
					return;

				// Appends a newline and 200 copies of the separator character.
				if (separatorlinechar != '\0')
					aMsg += $"\n{new string(separatorlinechar, 200)}";

				// MsgTyp.warn has no case here, so a warning only appears in the box when showmsg
				// is set.
				switch (msgType)
				{
					case MsgTyp.info:
						if (MehetANaplozas)
							L4NWrapper.Info(aMsg);
						
						break;
					case MsgTyp.error:
						L4NWrapper.Error(aMsg);
						break;
					case MsgTyp.character:
						// Written straight to the dated file as 200 repeats of the text, bypassing
						// NLog, the context prefix and MehetANaplozas.
						File.AppendAllText(Paths.DefaultLogFile(_logFilePath), $"{String.Concat(Enumerable.Repeat(aMsg, 200))}\n");
						break;
				}

				if (showmsg)
				{
					if (msgType == MsgTyp.info)
						MessageBox.Show(aMsg, "Információ", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					if (msgType == MsgTyp.warn)
						MessageBox.Show(aMsg, "Figyelem!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					if (msgType == MsgTyp.error)
						MessageBox.Show(aMsg, "Hiba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch { }
		}

		public void WriteLogsAndClearBuffer()
		{
			L4NWrapper.LogFilePath = _logFilePath;
			try
			{
                // Buffered warnings are not written. OrderBy is stable, so equal orders keep
                // insertion order: ("b",2),("a",1),("b",2) give "a\nb".
                var infomsg = string.Join("\n", _buffer.Distinct().ToList().OrderBy(p=>p.Item3).Where(z=>z.Item2== MsgTyp.info).Select(c => c.Item1));
				if (infomsg != string.Empty && MehetANaplozas)
				{
                    L4NWrapper.Info(infomsg);
				}

				infomsg = string.Join("\n", _buffer.Distinct().ToList().OrderBy(p=>p.Item3).Where(z => z.Item2 == MsgTyp.error).Select(c => c.Item1));
				if (infomsg != string.Empty)
				{
                    L4NWrapper.Error(infomsg);
				}
				// Reached only when both writes succeed; after an exception the buffer keeps its
				// messages.
				_buffer.Clear();
			}
			catch { }

		}

		public void ClearBuffer()
		{
			_buffer.Clear();
		}

	}

}
