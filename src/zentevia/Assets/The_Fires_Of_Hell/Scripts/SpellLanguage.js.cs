/*
 * Turns a spell's effect, strength, targeting, attributes and duration into an invented,
 * title-cased name. The first GetName call, or the first after ReInitLanguage, runs InitLanguage.
 * It gives each key a distinct random word, shuffles the order in which the six name parts are
 * joined, and decides whether a letter repeated across a join is written once. All of this state
 * is static, so until the next re-initialisation equal inputs always give the same name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SpellLanguage
{
	[NonSerialized]
	private static Dictionary<string, string> translator;
	
	[NonSerialized]
	private static bool initialized;
	
	[NonSerialized]
	private static bool abbreviate;
	
	/// <summary>
	/// Only clears the flag; the next GetName rebuilds the whole language, so names made before and
	/// after this call no longer match.
	/// </summary>
	public static void ReInitLanguage()
	{
		initialized = false;
	}
	
	private static void InitLanguage()
	{
		InitTranslator();
		InitOrderizer();
		abbreviate = UnityEngine.Random.Range(0, 2) == 0;
		initialized = true;
	}
	
	private static void InitTranslator()
	{
		translator = new Dictionary<string, string>();
		// Each inner array is a group of keys, and within a group blank words can appear only
		// before its first non-blank word. The lone "" key is overwritten by the fallback word
		// below.
		var associations = new String[][]{new String[]
		{
			"strength1",
			"strength2",
			"strength3"
		}, new String[]
		{
			"Self",
			"Select",
			"Touch",
			"Missile",
			"Spray",
			"Area",
			"Spell"
		}, new String[]
		{
			"SpellFire",
			"SpellHeal",
			"SpellRegeneration",
			"SpellIce",
			"SpellEarth",
			"SpellLightning",
			"SpellPoison",
			"SpellPhysical",
			"SpellTeleport",
			"SpellFatigue",
			"SpellBuildWall",
			"SpellPurify",
			"SpellIdentify",
			"SpellRestoreEnergy",
			"SpellReturn",
			"SpellMelee"
		}, new String[]
		{
			"attributes0",
			"attributes1",
			"attributes2",
			"attributes3"
		}, new String[]
		{
			"duration1",
			"duration3",
			"duration7",
			"duration15",
			"duration50",
			"durationlong"
		}, new String[]
		{
			""
		}};
		var usedWords = new List<String>();
		for (var group = 0; group < associations.Length; group++)
		{
			var firstSeg = true;
			for (var entry = 0; entry < associations[group].Length; entry++)
			{
				bool retry;
				do
				{
					retry = false;
					var word = MakeAWord(firstSeg);
					// Non-blank words must differ across all groups; continue jumps to the while
					// test, which retries with a fresh word.
					if (usedWords.Contains(word))
					{
						retry = true;
						continue;
					}
					var value = associations[group][entry];
					// attributes0 is always blank, so the lowest attribute level adds nothing to a
					// name.
					if (value == "attributes0")
					{
						word = "";
					}
					firstSeg = firstSeg && (word != "");
					translator.Add(value, word);
					if (word != "")
					{
						usedWords.Add(word);
					}
				}
				while (retry);
			}
		}
		bool retryFallback;
		do
		{
			retryFallback = false;
			// The fallback for an otherwise empty name is drawn with blanks disallowed and a
			// length target of ten.
			var s = MakeAWord(false, 10);
			if (usedWords.Contains(s))
			{
				retryFallback = true;
				continue;
			}
			translator[""] = s;
			break;
		}
		while (retryFallback);
	}
	
	private static string MakeAWord(bool CanBeBlank)
	{
		return MakeAWord(CanBeBlank, 3);
	}
	
	/// <summary>
	/// nextType records what was last appended: a start cluster is followed by a vowel, a vowel by
	/// another vowel or an end consonant, and an end consonant (also the initial state) by a vowel
	/// or a start cluster. wordLength is a soft limit, e.g. "squ" still becomes "squa" with a limit
	/// of 3.
	/// </summary>
	private static string MakeAWord(bool CanBeBlank, int wordLength)
	{
		var word = "";
		// a to u appear twice and y once, so y comes up 1 time in 11 draws over the whole array.
		var vowels = new char[]{
			'a',
			'e',
			'i',
			'o',
			'u',
			'a',
			'e',
			'i',
			'o',
			'u',
			'y'
		};
		var startConsonants = new String[]{
			"b",
			"bl",
			"br",
			"bw",
			"c",
			"ch",
			"cl",
			"cr",
			"d",
			"dr",
			"dw",
			"f",
			"fl",
			"fr",
			"g",
			"gh",
			"gl",
			"gr",
			"gw",
			"h",
			"j",
			"k",
			"kh",
			"kl",
			"kr",
			"kw",
			"l",
			"m",
			"mw",
			"n",
			"p",
			"ph",
			"pl",
			"pr",
			"qu",
			"r",
			"rh",
			"s",
			"sc",
			"sh",
			"sk",
			"sl",
			"sm",
			"sn",
			"sp",
			"squ",
			"st",
			"sv",
			"sw",
			"t",
			"th",
			"tr",
			"tw",
			"v",
			"vl",
			"vr",
			"w",
			"wh",
			"wr",
			"x",
			"y",
			"z"
		};
		var endConsonants = new String[]{
			"b",
			"bb",
			"bbs",
			"bs",
			"c",
			"ch",
			"ck",
			"cks",
			"ct",
			"d",
			"dd",
			"dds",
			"ds",
			"f",
			"ff",
			"ft",
			"g",
			"gg",
			"ggs",
			"gh",
			"gs",
			"h",
			"j",
			"k",
			"ks",
			"l",
			"ld",
			"lf",
			"lk",
			"lks",
			"ll",
			"lls",
			"lm",
			"lms",
			"ln",
			"lp",
			"lps",
			"ls",
			"lt",
			"lts",
			"m",
			"mb",
			"mm",
			"mms",
			"mp",
			"ms",
			"n",
			"nd",
			"ng",
			"ngs",
			"nk",
			"nks",
			"nn",
			"nns",
			"ns",
			"nt",
			"nx",
			"p",
			"ph",
			"pp",
			"pps",
			"ps",
			"r",
			"rb",
			"rbs",
			"rc",
			"rd",
			"rds",
			"rf",
			"rg",
			"rgs",
			"rj",
			"rk",
			"rks",
			"rl",
			"rm",
			"rn",
			"rns",
			"rp",
			"rps",
			"rr",
			"rrs",
			"rs",
			"rt",
			"rts",
			"rx",
			"s",
			"sh",
			"sk",
			"sm",
			"sp",
			"ss",
			"st",
			"t",
			"th",
			"ts",
			"tt",
			"tts",
			"tz",
			"v",
			"w",
			"wb",
			"wk",
			"wl",
			"wn",
			"wns",
			"ws",
			"x",
			"z"
		};
		var nextType = WordSegmentTypes.EndConsonants;
		if (CanBeBlank && (UnityEngine.Random.Range(0, 4) == 0))
		{
			nextType = WordSegmentTypes.Finish;
		}
		while (nextType != WordSegmentTypes.Finish)
		{
			if (nextType == WordSegmentTypes.StartConsonants)
			{
				word = word + vowels[UnityEngine.Random.Range(0, vowels.Length)];
				nextType = WordSegmentTypes.Vowel;
			}
			else if (nextType == WordSegmentTypes.Vowel)
			{
				var preventTripling = false;
				if (word.Length >= 2)
				{
					var list = new List<char>(vowels);
					if ((list.Contains(word[word.Length - 1])) && (list.Contains(word[word.Length - 2])))
					{
						preventTripling = true;
					}
				}
				if ((UnityEngine.Random.Range(0, 2) == 0) && (!preventTripling))
				{
					word = word + vowels[UnityEngine.Random.Range(0, vowels.Length)];
					nextType = WordSegmentTypes.Vowel;
				}
				else
				{
					word = word + endConsonants[UnityEngine.Random.Range(0, endConsonants.Length)];
					nextType = WordSegmentTypes.EndConsonants;
				}
			}
			else if (nextType == WordSegmentTypes.EndConsonants)
			{
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					// A word never starts with y, because y is the last entry and the exclusive
					// upper bound is lowered by one.
					var skipY = word.Length == 0 ? 1 : 0;
					word = word + vowels[UnityEngine.Random.Range(0, vowels.Length - skipY)];
					nextType = WordSegmentTypes.Vowel;
				}
				else
				{
					var seg = startConsonants[UnityEngine.Random.Range(0, startConsonants.Length)];
					// A letter repeated at the join is written once, e.g. "ab" plus "bl" gives
					// "abl".
					if ((word.Length > 0) && (word[word.Length - 1] == seg[0]))
					{
						word = word.Substring(0, word.Length - 1);
					}
					word = word + seg;
					nextType = WordSegmentTypes.StartConsonants;
				}
			}
			// Finishing needs the length reached or a 1-in-4 chance, but never directly after a
			// start cluster, so words never end on one.
			if ((word.Length >= wordLength) || (UnityEngine.Random.Range(0, 4) == 0))
			{
				if (nextType != WordSegmentTypes.StartConsonants)
				{
					nextType = WordSegmentTypes.Finish;
				}
			}
		}
		return word;
	}
	
	[NonSerialized]
	private static int[] orderizer = new int[]{0, 1, 2, 3, 4, 5};
	
	/// <summary>
	/// Fisher–Yates shuffle of the six part indexes in place; j runs over 0..i inclusive, and each
	/// call reshuffles the current order.
	/// </summary>
	private static void InitOrderizer()
	{
		var i = orderizer.Length - 1;
		while (i > 0)
		{
			var j = UnityEngine.Random.Range(0, i + 1);
			if (j != i)
			{
				var temp = orderizer[i];
				orderizer[i] = orderizer[j];
				orderizer[j] = temp;
			}
			i -= 1;
		}
	}
	
	/// <summary>
	/// The lone space part is the only separator, so a name has at most two words, and one if the
	/// space lands at an end and is trimmed. A key with no entry, such as an unlisted effect type
	/// name, makes the Dictionary indexer throw KeyNotFoundException.
	/// </summary>
	public static string GetName(SpellEffect effectType, int strength, SpellTarget targeting, int attributes, int duration)
	{
		if (!initialized)
		{
			InitLanguage();
		}
		var name = new String[6];
		name[0] = Translate(effectType.GetType().ToString());
		name[1] = TranslateStrength(strength);
		name[2] = Translate(Enum.GetName(typeof(SpellTarget), targeting));
		name[3] = TranslateAttributes(attributes);
		name[4] = TranslateDuration(duration);
		name[5] = " ";
		var final = "";
		for (var i = 0; i < orderizer.Length; i++)
		{
			var unabbreviated = name[orderizer[i]];
			// For example "kal" followed by "lop" gives "kalop" when merging is on.
			if (abbreviate && final.Length > 0 && unabbreviated.Length > 0 && 
				final[final.Length - 1] == unabbreviated[0])
			{
				final = final.Substring(0, final.Length - 1);
			}
			final = final + unabbreviated;
		}
		final = final.Trim();
		if (final == "")
		{
			final = Translate("");
		}
		return new System.Globalization.CultureInfo("en-US").TextInfo.ToTitleCase(final);
	}
	
	private static string Translate(string strIn)
	{
		return translator[strIn];
	}
	
	private static string TranslateStrength(int stren)
	{
		// 1–3 give strength1, 4–6 strength2 and 7–9 strength3; other values have no key.
		stren = Mathf.CeilToInt(stren / 3f);
		return translator["strength" + stren];
	}
	
	private static string TranslateAttributes(int attr)
	{
		return translator["attributes" + attr];
	}
	
	private static string TranslateDuration(int dur)
	{
		// For example 10 maps to duration15 and 60 to durationlong.
		return dur <= 1 ? translator["duration1"] : dur <= 3 ? translator["duration3"] : dur <= 
			7 ? translator["duration7"] : dur <= 15 ? translator["duration15"] : dur <= 50 ? translator[
				"duration50"] : translator["durationlong"];
	}
}
