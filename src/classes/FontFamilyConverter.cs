/*
 * Turns a bound FontFamily into a display name in the app's current UI language. If there is no
 * name in that language it falls back to the en-us name, and then to the first name the family
 * holds. A null value gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;


namespace Photooptimizer.classes
{
	class FontFamilyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return "";

			string frmCurLangFullID = "en-us";
			if (Ash_Lang2.AshLangManager.CurrentLanguage != null)
				frmCurLangFullID = Ash_Lang2.AshLangManager.CurrentLanguage.FullID;

			// Any value that is not a FontFamily throws InvalidCastException here.
			FontFamily fontFamily = (FontFamily)value;

			XmlLanguage cur_lang = XmlLanguage.GetLanguage(frmCurLangFullID);
			string str_out;

			if (cur_lang != null && fontFamily.FamilyNames.TryGetValue(cur_lang, out str_out))
			{
				return str_out;
			}
			else
			{
				cur_lang = XmlLanguage.GetLanguage("en-us");
				if (cur_lang != null && fontFamily.FamilyNames.TryGetValue(cur_lang, out str_out))
				{
					return str_out;
				}
				else
				{
					// Reached only when the family has neither a current-language name nor an
					// en-us name, so the FamilyNames enumeration order decides which name is
					// shown.
					if (fontFamily.FamilyNames.Count > 0)
					{
						IEnumerator<string> names = fontFamily.FamilyNames.Values.GetEnumerator();
						if (names.MoveNext())
							return names.Current;
						return "";
					}
					else
						return "";
				}
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
