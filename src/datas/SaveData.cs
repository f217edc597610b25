/*
 * Serializable save record with no fields, so instances carry no data.
 */
using UnityEngine;
using System;

namespace datas
{
    [Serializable]
    public class SaveData
    {
        public SaveData()
        {
        }
    }

}
