/*
 * Models a timed status effect on a character. Each Tick runs the tick callback with the stored
 * strength while turns remain and counts the duration down. Once isExpired holds, the optional
 * expiry callback supplies a closing message. setTickCallback lets Boo code supply the callback as
 * an ICallable.
 */
using System;

public delegate string ProcCB(int strength, scriptCharacter character);

public delegate string ExpiryCB();

[Serializable]
public class Condition
{
	private int duration;

	private ProcCB tickCallback;

	private int strength;

	private string name;

	private ExpiryCB expiryCallback;

	public Condition(ProcCB cb, int dur, int str, string nam)
	{
		tickCallback = cb;
		duration = dur;
		strength = str;
		name = nam;
	}

	public Condition(ProcCB cb, int dur, int str, string nam, ExpiryCB xpcb)
	{
		tickCallback = cb;
		duration = dur;
		strength = str;
		name = nam;
		expiryCallback = xpcb;
	}

	public virtual int getDuration() => duration;

	public virtual void setDuration(int dur)
	{
		duration = dur;
	}

	public virtual string ReportExpiry() => (expiryCallback == null) ? string.Empty : expiryCallback();

	public virtual string Tick(scriptCharacter character)
	{
		string result = string.Empty;
		// The callback runs only while duration is positive, but the count drops on every call.
		// With duration 2, the first two ticks proc and reach 0, so the condition is expired; a
		// third tick returns an empty string and goes to -1.
		if (duration > 0)
		{
			result = tickCallback(strength, character);
		}
		duration--;
		return result;
	}

	public virtual void setTickCallback(Boo.Lang.ICallable func)
	{
		// Wraps the callable so it receives strength and character as an object array; its return
		// value must be a string or the cast throws.
		tickCallback = (strength, character) => (string)func.Call(new object[] { strength, character });
	}

	public virtual bool isExpired() => duration <= 0;

	public virtual string getName() => name;

	public virtual int getStrength() => strength;
}
