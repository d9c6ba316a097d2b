/*
 * Pairs a byte index with a QualityTemplate as a serializable record.
 */
using UnityEngine;
using System;

[Serializable]
public class Templates
{
    public byte indexID;
    public QualityTemplate Template;

}
