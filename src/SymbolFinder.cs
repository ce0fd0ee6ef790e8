using System;
using EnvDTE;

namespace VisualStudioJawsAddin
{
	public static class SymbolFinder
	{
		/// <summary>
		/// Retrieve the text of the line the caret resides on.
		/// </summary>
		private static string GetTextOfLineContainingCaret( TextSelection selection,  out int caretOffset )
		{
			EditPoint caretEditPoint = selection.ActivePoint.CreateEditPoint();
			EditPoint lineStart = caretEditPoint.CreateEditPoint();
			lineStart.StartOfLine();
			EditPoint lineEnd = caretEditPoint.CreateEditPoint();
			lineEnd.EndOfLine();
			var lineText = lineStart.GetText( lineEnd );
			// LineCharOffset is 1-based; subtracting 1 gives a string index, so column 5 becomes
			// index 4.
			caretOffset = caretEditPoint.LineCharOffset - 1;
			return lineText;
		}

		/// <summary>
		/// Returns the symbol under the caret
		/// </summary>
		internal static string GetSymbolAtCaret( Document doc )
		{
			if ( doc == null ) { return null; }
			TextSelection selection = (TextSelection)doc.Selection;
			if ( selection == null ) { return null; }
			// A non-empty selection is returned as it is, without scanning for symbol bounds.
			if ( !selection.IsEmpty ) { return selection.Text; }

			int caretOffset;
			var lineText = GetTextOfLineContainingCaret( selection,out caretOffset );
			if ( lineText == null ) { return null; }
			var start = FindStartOfSymbol( lineText,caretOffset );
			// -1 means the caret is on whitespace or past the end of the line.
			if ( start < 0 ) { return null; }
			var end = FindEndOfSymbol( lineText,caretOffset );
			// Example: in "obj.Field.Sub" with the caret on 'F', start is 0 and end is 9, giving
			// "obj.Field".
			return lineText.Substring( start,end - start );
		}

		/// <summary>
		/// Find start of the symbol on given caret line position
		/// </summary>
		private static int FindStartOfSymbol( string buffer,int caretLineOffset )
		{
			// Walks left over letters, digits, '_', '.' and both characters of "->". For "a->b"
			// with the caret on 'b' (index 3) it returns 0.
			var scanner = caretLineOffset;
			if ( scanner >= buffer.Length || char.IsWhiteSpace( buffer[ scanner ] ) ) { return -1; }

			while ( scanner > 0 )
			{
				var c = buffer[ scanner - 1 ];
				if ( char.IsWhiteSpace( c ) ) { break; }
				if ( char.IsLetterOrDigit( c ) || c == '_' || c == '.' ) { scanner--; continue; }
				if ( scanner > 1 && c == '>' && buffer[ scanner - 2 ] == '-' ) { scanner--; continue; }
				if ( scanner < buffer.Length && c == '-' && buffer[ scanner ] == '>' ) { scanner--; continue; }
				break;
			}
			return scanner;
		}

		/// <summary>
		/// Find end of the symbol on given caret line position
		/// </summary>
		private static int FindEndOfSymbol( string buffer,int caretLineOffset )
		{
			var scanner = caretLineOffset;

			//Move the scanner tighter to the symbol till the end
			if ( scanner < buffer.Length - 2 && buffer[ scanner ] == '-' && buffer[ scanner + 1 ] == '>' ) { scanner += 2; }
			if ( scanner > 0 && buffer[ scanner ] == '>' && buffer[ scanner - 1 ] == '-' ) { scanner++; }
			if ( buffer[ scanner ] == '.' ) { scanner++; }

			// Only letters, digits and '_' extend the end, so member access to the right of the
			// caret is not included.
			while ( scanner < buffer.Length )
			{
				var c = buffer[ scanner ];
				if ( !char.IsLetterOrDigit( c ) && c != '_' ) { break; }
				scanner++;
			}

			return scanner;
		}
	}
}
