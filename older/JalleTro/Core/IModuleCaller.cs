/*
 * Invokes a module by name with JSON array arguments and returns an untyped object.
 */
using System;
using Newtonsoft.Json.Linq;

namespace JalleTro.Core
{
    public interface IModuleCaller
    {
        Object Call(string name, JArray args);
    }
}
