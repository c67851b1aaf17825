using System.Text;

namespace CYRATIA.Managed.Text
{
	/// <summary>
	/// Korean text helpers. A Korean particle depends on whether the syllable before it ends in a
	/// final consonant (batchim), so texts made from templates write both forms, as 을(를) or
	/// (을)를, and ReplacePPWord keeps the one that fits the word in front.
	/// </summary>
	public static class Korean
	{
		const char kFirstSyllable = '\uAC00';
		const char kLastSyllable = '\uD7A3';
		const int kRieulFinal = 8;	// ㄹ as a final consonant: takes 로 like a syllable without one

		// The final consonant of each digit's reading (0 none, 1 ㄱ, 8 ㄹ, 16 ㅁ, 21 ㅇ).
		static readonly int[] s_digitFinals = { 21, 8, 0, 16, 0, 0, 1, 8, 8, 0 };

		// Particle pairs: the form after a final consonant, the form after none.
		static readonly string[][] s_pairs =
		{
			new[] { "으로", "로" },
			new[] { "이라", "라" },
			new[] { "을", "를" },
			new[] { "이", "가" },
			new[] { "은", "는" },
			new[] { "과", "와" },
			new[] { "아", "야" },
		};

		/// <summary>
		/// Replaces every written-out particle pair (을(를), 를(을), (을)를, 을/를, 이(가), 은(는), 과(와),
		/// 으로(로), (으)로, 아(야), 이라(라) ...) with the form that fits the syllable before it. After
		/// a digit the form follows its Korean reading; after any other character that is not a
		/// Hangul syllable (a Latin letter, a bracket) the form for no final consonant is kept. Null gives an empty string.
		/// </summary>
		public static string ReplacePPWord(string src)
		{
			if (string.IsNullOrEmpty(src))
			{
				return string.Empty;
			}

			StringBuilder output = new StringBuilder(src.Length);
			int i = 0;
			while (i < src.Length)
			{
				int length;
				int pair;
				if (MatchPair(src, i, out length, out pair))
				{
					char previous = output.Length > 0 ? output[output.Length - 1] : '\0';
					output.Append(UsesFinalForm(previous, pair) ? s_pairs[pair][0] : s_pairs[pair][1]);
					i += length;
				}
				else
				{
					output.Append(src[i]);
					i++;
				}
			}
			return output.ToString();
		}

		// Whether the particle after this character takes the form for a final consonant.
		static bool UsesFinalForm(char previous, int pair)
		{
			int final;
			if (previous >= '0' && previous <= '9')
			{
				// A digit is read in Sino-Korean: 영 일 이 삼 사 오 육 칠 팔 구.
				final = s_digitFinals[previous - '0'];
			}
			else if (previous >= kFirstSyllable && previous <= kLastSyllable)
			{
				final = (previous - kFirstSyllable) % 28;
			}
			else
			{
				return false;
			}
			if (final == 0)
			{
				return false;
			}
			// (으)로: a syllable ending in ㄹ takes 로.
			if (pair == 0 && final == kRieulFinal)
			{
				return false;
			}
			return true;
		}

		// A written-out pair at index: A(B), B(A), (A)B, A/B or B/A for one of the pairs.
		static bool MatchPair(string src, int index, out int length, out int pair)
		{
			for (pair = 0; pair < s_pairs.Length; pair++)
			{
				string withFinal = s_pairs[pair][0];
				string without = s_pairs[pair][1];
				string[] forms =
				{
					withFinal + "(" + without + ")",
					without + "(" + withFinal + ")",
					"(" + withFinal + ")" + without,
					withFinal + "/" + without,
					without + "/" + withFinal,
				};
				// (으)로 is written with only the extra syllable in brackets.
				if (pair == 0)
				{
					forms[2] = "(으)로";
				}
				for (int f = 0; f < forms.Length; f++)
				{
					if (string.CompareOrdinal(src, index, forms[f], 0, forms[f].Length) == 0)
					{
						length = forms[f].Length;
						return true;
					}
				}
			}
			length = 0;
			return false;
		}
	}
}
