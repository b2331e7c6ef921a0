/*
 * Serializable key and value pair, named like the dependency fields that API_UpdateBookStatus
 * sends.
 */
using System;

[Serializable]
public class DependencyData
{
    public string dependency_key;
    public string dependency_value;
}
