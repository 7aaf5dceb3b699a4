/*
 * Lets a subclass supply its coroutine by overriding Start, which each Execute invokes anew.
 */
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    public abstract class ChoreBase : Chore
    {
        protected ChoreBase() : base(null)
        {
            this.SetFactory(Start);
        }

        abstract public IEnumerator Start();
    }
}
