using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class SpellLanguage
{
	[NonSerialized]
	private static Dictionary<string, string> translator;
	
	[NonSerialized]
	private static bool initialized;
	
	[NonSerialized]
	private static bool abbreviate;
	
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
		var associations/* of String[] */ = new String[][]{new String[]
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
		var usedWords/* of String() */ = new List<String>();
		for (var key/* of int */ = 0; key/* of int */ < associations.Length; key/* of int */++)
		{
			var firstSeg/* of boolean */ = true;
			for (var key3/* of int */ = 0; key3/* of int */ < associations[key/* of int */].Length; key3/* of int */++)
			{
				bool cont/* of boolean */;
				do
				{
					cont/* of boolean */ = false;
					var ses/* of String */ = MakeAWord(firstSeg/* of boolean */);
					if (usedWords/* of String() */.Contains(ses/* of String */))
					{
						cont/* of boolean */ = true;
						continue;
					}
					var value/* of String */ = associations[key/* of int */][key3/* of int */];
					if (value/* of String */ == "attributes0")
					{
						ses/* of String */ = "";
					}
					firstSeg/* of boolean */ = firstSeg/* of boolean */ && (ses/* of String */ != "");
					translator/* of IDictionary */.Add(value/* of String */, ses/* of String */);
					if (ses/* of String */ != "")
					{
						usedWords/* of String() */.Add(ses/* of String */);
					}
				}
				while (cont);
			}
		}
		bool cont2/* of boolean */;
		do
		{
			cont2/* of boolean */ = false;
			var s/* of String */ = MakeAWord(false, 10);
			if (usedWords/* of String() */.Contains(s/* of String */))
			{
				cont2/* of boolean */ = true;
				continue;
			}
			translator/* of IDictionary */[""] = s/* of String */;
			break;
		}
		while (cont2);
	}
	
	private static string MakeAWord(bool CanBeBlank)
	{
		return MakeAWord(CanBeBlank, 3);
	}
	
	private static string MakeAWord(bool CanBeBlank, int wordLength)
	{
		var word/* of String */ = "";
		var vowels/* of char[] */ = new char[]{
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
		var startConsonants/* of String() */ = new String[]{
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
		var endConsonants/* of String() */ = new String[]{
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
		var nextType/* of WordSegmentTypes */ = WordSegmentTypes.EndConsonants;
		if (CanBeBlank && (UnityEngine.Random.Range(0, 4) == 0))
		{
			nextType/* of WordSegmentTypes */ = WordSegmentTypes.Finish;
		}
		while (nextType/* of WordSegmentTypes */ != WordSegmentTypes.Finish)
		{
			var switchValue/* of WordSegmentTypes */ = nextType/* of WordSegmentTypes */;
			if (switchValue/* of WordSegmentTypes */ == WordSegmentTypes.StartConsonants)
			{
				word/* of String */ = word/* of String */ + vowels/* of char[] */[UnityEngine.Random.Range(0, vowels/* of char[] */.Length)];
				nextType/* of WordSegmentTypes */ = WordSegmentTypes.Vowel;
			}
			else if (switchValue/* of WordSegmentTypes */ == WordSegmentTypes.Vowel)
			{
				var preventTripling/* of boolean */ = false;
				if (word/* of String */.Length >= 2)
				{
					var list/* of List.<char> */ = new List<char>(vowels/* of char[] */);
					if ((list/* of List.<char> */.Contains(word/* of String */[word/* of String */.Length - 1])) && (list/* of List.<char> */.Contains(word/* of String */[word/* of String */.Length - 2])))
					{
						preventTripling/* of boolean */ = true;
					}
				}
				if ((UnityEngine.Random.Range(0, 2) == 0) && (!preventTripling/* of boolean */))
				{
					word/* of String */ = word/* of String */ + vowels/* of char[] */[UnityEngine.Random.Range(0, vowels/* of char[] */.Length)];
					nextType/* of WordSegmentTypes */ = WordSegmentTypes.Vowel;
				}
				else
				{
					word/* of String */ = word/* of String */ + endConsonants/* of String() */[UnityEngine.Random.Range(0, endConsonants/* of String() */.Length)];
					nextType/* of WordSegmentTypes */ = WordSegmentTypes.EndConsonants;
				}
			}
			else if (switchValue/* of WordSegmentTypes */ == WordSegmentTypes.EndConsonants)
			{
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					var num/* of int */ = word/* of String */.Length == 0 ? 1 : 0;
					word/* of String */ = word/* of String */ + vowels/* of char[] */[UnityEngine.Random.Range(0, vowels/* of char[] */.Length - num/* of int */)];
					nextType/* of WordSegmentTypes */ = WordSegmentTypes.Vowel;
				}
				else
				{
					var seg/* of String */ = startConsonants/* of String() */[UnityEngine.Random.Range(0, startConsonants/* of String() */.Length)];
					if ((word/* of String */.Length > 0) && (word/* of String */[word/* of String */.Length - 1] == seg/* of String */[0]))
					{
						word/* of String */ = word/* of String */.Substring(0, word/* of String */.Length - 1);
					}
					word/* of String */ = word/* of String */ + seg/* of String */;
					nextType/* of WordSegmentTypes */ = WordSegmentTypes.StartConsonants;
				}
			}
			if ((word/* of String */.Length >= wordLength) || (UnityEngine.Random.Range(0, 4) == 0))
			{
				if (nextType/* of WordSegmentTypes */ != WordSegmentTypes.StartConsonants)
				{
					nextType/* of WordSegmentTypes */ = WordSegmentTypes.Finish;
				}
			}
		}
		return word/* of String */;
	}
	
	[NonSerialized]
	private static int[] orderizer = new int[]{0, 1, 2, 3, 4, 5};
	
	private static void InitOrderizer()
	{
		var i/* of int */ = orderizer.Length - 1;
		while (i/* of int */ > 0)
		{
			var j/* of int */ = UnityEngine.Random.Range(0, i/* of int */ + 1);
			if (j/* of int */ != i/* of int */)
			{
				var temp/* of int */ = orderizer[i/* of int */];
				orderizer[i/* of int */] = orderizer[j/* of int */];
				orderizer[j/* of int */] = temp/* of int */;
			}
			i/* of int */ -= 1;
		}
	}
	
	public static string GetName(SpellEffect effectType, int strength, SpellTarget targeting, int attributes, int duration)
	{
		if (!initialized)
		{
			InitLanguage();
		}
		var name/* of String */ = new String[6];
		name/* of String() */[0] = Translate(UnityRuntimeServices.GetTypeOf(effectType).ToString());
		name/* of String() */[1] = TranslateStrength(strength);
		name/* of String() */[2] = Translate(Enum.GetName(typeof(SpellTarget), targeting));
		name/* of String() */[3] = TranslateAttributes(attributes);
		name/* of String() */[4] = TranslateDuration(duration);
		name/* of String() */[5] = " ";
		var final/* of String */ = "";
		for (var i/* of int */ = 0; i/* of int */ < orderizer.Length; i/* of int */++)
		{
			var unabbreviated/* of String */ = name/* of String() */[orderizer[i/* of int */]];
			if (abbreviate && final/* of String */.Length > 0 && unabbreviated/* of String */.Length > 0 && 
				final/* of String */[final/* of String */.Length - 1] == unabbreviated/* of String */[0])
			{
				final/* of String */ = final/* of String */.Substring(0, final/* of String */.Length - 1);
			}
			final/* of String */ = final/* of String */ + unabbreviated/* of String */;
		}
		final/* of String */ = final/* of String */.Trim();
		if (final/* of String */ == "")
		{
			final/* of String */ = Translate("");
		}
		return new System.Globalization.CultureInfo("en-US").TextInfo.ToTitleCase(final/* of String */);
	}
	
	private static string Translate(string strIn)
	{
		return translator[strIn];
	}
	
	private static string TranslateStrength(int stren)
	{
		stren = Mathf.CeilToInt(stren / 3f);
		return translator["strength" + stren];
	}
	
	private static string TranslateAttributes(int attr)
	{
		return translator["attributes" + attr];
	}
	
	private static string TranslateDuration(int dur)
	{
		return dur <= 1 ? translator["duration1"] : dur <= 3 ? translator["duration3"] : dur <= 
			7 ? translator["duration7"] : dur <= 15 ? translator["duration15"] : dur <= 50 ? translator[
				"duration50"] : translator["durationlong"];
	}
}
