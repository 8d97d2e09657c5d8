using System;
using Boo.Lang;

//the callable types that Boo generated for scriptActiveObject's callbacks
public static class CompilerGenerated
{
    public delegate bool ca();
    public delegate StepStage cc();

    public class ce : ICallable
    {
        private readonly Action action;

        public ce(Action action)
        {
            this.action = action;
        }

        public object Call(object[] args)
        {
            action();
            return null;
        }
    }
}
