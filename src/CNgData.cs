/*
 * Holds one flagged sample: its drawing rectangle, its picture and disc radii, its address and its
 * level.
 */
using System;
using System.Drawing;

internal class CNgData
{
	public ValueType rect;
	public double imgRadius;
	public double discRadius;
	public UInt32 address;
	public E_INSPEC_RESULT result;
    public CNgData()
	{
    	Rectangle rect = new Rectangle();
    	this.rect = rect;
	}
}
