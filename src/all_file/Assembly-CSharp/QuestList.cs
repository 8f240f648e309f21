/*
 * Holds one quest row of eight fields. QuestManager.CreateQuestList reads _dataType to choose how
 * to parse each field and uses _dataSize as the number of rows to build. It hands each parsed row
 * to SetData, which casts the values into the fields in order.
 */
using UnityEngine;
using System;

public class QuestList : ScriptableObject,ICloneable
{
	public static readonly int _dataSize = 27;
	public static readonly string[] _dataType = {"INT","STRING","INT","INT","INT","INT","INT","INT"};

	public int _id;
	public string _name;
	public int _place;
	public int _stepMax;
	public int _stamina;
	public int _difficulty;
	public int _type;
	public int _reqChara;

	object ICloneable.Clone()
	{
		return this.Clone();
	}
	public QuestList Clone()
	{
		return MemberwiseClone() as QuestList;
	}
	
	public void SetData(object[] data)
	{
		_id=(int)data[0];
		_name=(string)data[1];
		_place=(int)data[2];
		_stepMax=(int)data[3];
		_stamina=(int)data[4];
		_difficulty=(int)data[5];
		_type=(int)data[6];
		_reqChara=(int)data[7];
	}
}
