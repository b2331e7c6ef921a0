/*
 * Token reply with the same fields and "0" defaults as API_GetToken.Response, kept as a separate
 * top-level class.
 */
using System;
using UnityEngine;

[Serializable]
//====================================================================================================
public class GetTokenAPI
{
    [SerializeField]
    public string token = "0";
    [SerializeField]
    public string result_code = "0";
}
//====================================================================================================
//EOF
