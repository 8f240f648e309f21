/*
 * Holds one map-point row of nine fields, including the float positions _posX and _posY. SetData
 * casts an object row into them in _dataType order, and Clone returns a shallow memberwise copy.
 */
using UnityEngine;
using System;

public class MapParameter : ScriptableObject,ICloneable
{
	public static readonly int _dataSize = 8;
	public static readonly string[] _dataType = {"INT","STRING","INT","INT","FLOAT","FLOAT","INT","STRING","STRING"};

	public int _id;
	public string _name;
	public int _iconType;
	public int _nullPos;
	public float _posX;
	public float _posY;
	public int _activeFlg;
	public string _enemyTbl;
	public string _detail;

	object ICloneable.Clone()
	{
		return this.Clone();
	}
	public MapParameter Clone()
	{
		return MemberwiseClone() as MapParameter;
	}
	
	public void SetData(object[] data)
	{
		_id=(int)data[0];
		_name=(string)data[1];
		_iconType=(int)data[2];
		_nullPos=(int)data[3];
		_posX=(float)data[4];
		_posY=(float)data[5];
		_activeFlg=(int)data[6];
		_enemyTbl=(string)data[7];
		_detail=(string)data[8];
	}
}
