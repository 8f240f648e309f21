/*
 * Holds one effect record. SetData casts a seven-element object row into an int ID, five strings
 * and an int in _dataType order, and Clone returns a shallow memberwise copy.
 */
using UnityEngine;
using System;

public class EffectList : ScriptableObject,ICloneable
{
	public static readonly int _dataSize = 2;
	public static readonly string[] _dataType = {"INT","STRING","STRING","STRING","INT","STRING","STRING"};

	public int _id;
	public string _attack;
	public string _arrow;
	public string _magic;
	public int _special;
	public string _breath;
	public string _bomb;

	object ICloneable.Clone()
	{
		return this.Clone();
	}
	public EffectList Clone()
	{
		return MemberwiseClone() as EffectList;
	}
	
	public void SetData(object[] data)
	{
		_id=(int)data[0];
		_attack=(string)data[1];
		_arrow=(string)data[2];
		_magic=(string)data[3];
		_special=(int)data[4];
		_breath=(string)data[5];
		_bomb=(string)data[6];
	}
}
