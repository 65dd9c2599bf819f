/*
 * Collects IUpdateValue parameters under one shared priority so they can be refreshed together.
 * Add and Remove take a user object with each parameter.
 */
using System;
using System.Collections.Generic;


namespace Obtanix.DataAccess
{
    public interface IUpdateGroup
    {
        int Priority { get; set; }
        void Add( IUpdateValue parameter, Object user );
        void Remove( IUpdateValue parameter, Object user );
        void Clear();
        bool IsEmpty { get; }
        void UpdateParameters();
        List<IUpdateValue> Parameters { get; }
	}
}
