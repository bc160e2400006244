using System;

namespace LyrikString.Example
{
	public class Program
	{
		// Reads an HTML file (whatever its mark), prints its text and saves that text as UTF-8
		// with a mark.
		public static int Main(string[] args)
		{
			if(args.Length < 2)
			{
				Console.WriteLine("usage: dotnet run --project example -- IN OUT");
				return 1;
			}
			Strings s = new Strings();
			string text = s.parseHTML(s.fileRead(args[0], 0, 0));
			Console.WriteLine(text);
			s.fileSave(args[1], text, 0, true, Strings.Encodings.UTF8);
			return 0;
		}
	}
}
