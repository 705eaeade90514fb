/*
 * Holds a set of public fields for columns, dates, times, titles, sums and values that other code
 * fills and reads; the constructor only sets starting values.
 */
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace ElviRio
{
	public class DataArray
	{
		public bool beNoData;
		public int nbrOfCol;
		public string[] colArr;
		public string[] colArrPrt;
		public string[] dateArr;
		public string[] timeArr;
		public int[] tagTitleArr;
		public string[] titleArr;
		public string[] sumArr;
		public int startHour;
		public int startMin;
		public int rptHour;
		public int rptMin;
		public int shiftHour;
		public int shiftMin;
			
		public int nbrDate;
		public int nbrTime;

		public double[] valArr;
		public int[] valCntArr;
		public double[] lastValArr;
		
		public string[] MaxValueArr;
		public string[] MinValueArr;
		public string[] AvgValueArr;
		public string[] LastValueArr;
		public string[] TotalValueArr;
		
		/// <summary>
		/// Allocates fixed sizes only for lastValArr (13), tagTitleArr (4), titleArr (3) and sumArr
		/// (5). The value, count, column and time arrays are set to null, and dateArr and the
		/// Max/Min/Avg/Last/Total arrays are left at their default of null. Callers must allocate
		/// these before indexing them.
		/// </summary>
		public DataArray()
		{
			lastValArr = new double[13];
			this.valArr = null;
			this.valCntArr = null;
			this.beNoData = false;
			this.colArr = null;
			this.colArrPrt = null;
			this.tagTitleArr = new int[4];
			this.titleArr = new string[3];
			this.sumArr = new string[5];
			this.startHour = 0;
			this.startMin = 0;
			this.rptHour = 0;
			this.rptMin = 0;
			this.shiftHour = 0;
			this.shiftMin = 0;
			this.nbrDate = 0;
			this.nbrTime = 0;
			this.timeArr = null;
		}
	}
}
