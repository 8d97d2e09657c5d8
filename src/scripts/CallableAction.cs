/*
 * Wraps a parameterless Action as a Boo ICallable; Call ignores its arguments and returns null.
 */
using System;
using Boo.Lang;

public class CallableAction : ICallable
{
    Action action;

    public CallableAction(Action action)
    {
        this.action = action;
    }

    public object Call(object[] args)
    {
        action();
        return null;
    }
}
