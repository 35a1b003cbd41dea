/*
 * Wraps one BI event in a using block: construction starts a log for the category on the handler,
 * and Dispose ends it.
 */
using System;
using UnityEngine;

namespace Braribex.Luceo
{
    public sealed class BILogScope : IDisposable
    {
        private IBIHandler _handler;

        public BILogScope(IBIHandler handler, string category)
        {
            _handler = handler;
            _handler.StartLog(category);
        }

        public void Dispose()
        {
            _handler.EndLog();
        }

        public IBIHandler BI => _handler;
    }
}
