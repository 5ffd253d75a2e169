/*
 * Six languages, numbered from zero in declared order, starting at German.
 */
namespace AngelXNA.Infrastructure.Storage
{
	public enum Language {		
		German = 0,
		Spanish,
		French,
		Italian,
		Japanese,
		English
	}
}
