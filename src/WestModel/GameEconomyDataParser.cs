/*
 * Implements the economy-data parser by returning a new, empty GameEconomyData and ignoring the
 * context.
 */
using BaseModel;
using UnityEngine;

namespace WestModel
{
    public class GameEconomyDataParser : IGedParser 
    {
		public IGameEconomyData Parse(IGedParserContext context)
		{
			GameEconomyData config = new GameEconomyData();

            return config;
		}
    }
}
