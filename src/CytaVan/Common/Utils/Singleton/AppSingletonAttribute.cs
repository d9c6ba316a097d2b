/*
 * Defines an empty attribute that carries no data and declares no members.
 */
using System;

namespace CytaVan.Common.Utils.Singleton
{
	public class AppSingletonAttribute : Attribute
	{
	}
}
