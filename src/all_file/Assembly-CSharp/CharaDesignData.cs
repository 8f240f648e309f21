/*
 * Holds one character-design record. SetData casts an int, string, int object row into the fields
 * in _dataType order, and Clone returns a shallow memberwise copy.
 */
using UnityEngine;
using System;

public class CharaDesignData : ScriptableObject,ICloneable
{
	public static readonly int _dataSize = 60;
	public static readonly string[] _dataType = {"INT","STRING","INT"};

	public int _cid;
	public string _modelFile;
	public int _spriteID;

	object ICloneable.Clone()
	{
		return this.Clone();
	}
	public CharaDesignData Clone()
	{
		return MemberwiseClone() as CharaDesignData;
	}
	
	public void SetData(object[] data)
	{
		_cid=(int)data[0];
		_modelFile=(string)data[1];
		_spriteID=(int)data[2];
	}
}
