/*
 * Builds display strings for prices, car stats and part stats from numbers formatted with
 * Global.MoneyFormatter and localized templates from LocaleManager. Templates are filled by
 * replacing their "%value%" placeholder. Part upgrade prices and power are scaled per grade by the
 * two coefficient tables. Speeds are divided by KM_PER_MILE when the locale is "en".
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using CyroNor.TunerLife;

public class TextUtil {
	/// <summary>
	/// Upgrade price multipliers, indexed directly by grade in GetPriceUpgrade.
	/// </summary>
	static float[] mGradesPriceCoefs = new float[]{0.2f, 0.3f, 0.5f, 1.0f, 1.1f};
	/// <summary>
	/// Part power multipliers, read through CalculateGradeParamCoef with a one-slot offset.
	/// </summary>
	static float[] mGradesParamCoefs = new float[]{0.3f, 0.6f, 1.0f, 1.1f};
	static int MAX_GRADE = 3;


	/// <summary>
	/// Zero decimal places with comma grouping, so 1500 gives "1,500".
	/// </summary>
	public static string FormatPriceValue(int value) {
		return value.ToString("N", Global.MoneyFormatter);
	}


	public static string GetRUR(int value) {
		return value.ToString (
			"N",
			Global.MoneyFormatter)+" "+CyroNor.Utils.LocaleManager.GetString ("MONEY_RUR");
	}

	public static string GetEUR(int value) {
		return value.ToString (
			"N",
			Global.MoneyFormatter)+" "+CyroNor.Utils.LocaleManager.GetString ("MONEY_EUR");
	}

	/// <summary>
	/// The EUR price wins unless it is zero; GetPrice(DC_ShopAttrData) prefers RUR instead when
	/// both are set.
	/// </summary>
	public static string GetPriceUpgradeFull(DC_ShopAttrData data){
		if (data.priceEU == 0) {
			return GetPriceInt (data.priceRU);
		}
		return GetPriceEUR (data.priceEU);
	}

	/// <summary>
	/// grade must be 0 to 4 or the table lookup throws, and grade 3 returns 1 EUR before any
	/// lookup. With a zero EUR price, the RUR price is scaled by the grade multiplier and rounded
	/// half up: priceRU 5 at grade 2 gives 2.5 + 0.5 = 3. A non-zero EUR price is shown unscaled.
	/// </summary>
	public static string GetPriceUpgrade(DC_ShopAttrData data, int grade){
		if (grade == mGradesPriceCoefs.Length-2 ) { //Временное решение, так как сервер пока передает неверные цены (на 1 мене).
			return GetPriceEUR(1);
		}
		if (data.priceEU == 0) {
			
			float coef = mGradesPriceCoefs [grade];
			int value = (int)(data.priceRU*coef+0.5f);
			return GetPriceInt (value);
		}
		return GetPriceEUR (data.priceEU);
	}

	public static string GetPriceInt(int value){
		return value.ToString (
			"N",
			Global.MoneyFormatter)+" "+CyroNor.Utils.LocaleManager.GetString ("MONEY_RUR");
	}

	/// <summary>
	/// Shows EUR first, followed by " + " and the RUR amount when both are positive. Otherwise it
	/// shows whichever is positive, or "0" with the RUR label when neither is. So 1500 EUR and
	/// 20000 RUR shows "1,500 &lt;EUR label&gt; + 20,000 &lt;RUR label&gt;".
	/// </summary>
	public static string GetPrice(DC_CarData data) {
		if (data.priceEU > 0) {
			var priceString = data.priceEU.ToString (
				"N",
				Global.MoneyFormatter) + " " + CyroNor.Utils.LocaleManager.GetString ("MONEY_EUR");
			if (data.priceRU > 0) {
				priceString += " + " + data.priceRU.ToString (
					"N",
					Global.MoneyFormatter) + " " + CyroNor.Utils.LocaleManager.GetString ("MONEY_RUR");
			}
			return priceString;
		} else if (data.priceRU > 0) {
			return data.priceRU.ToString (
				"N",
				Global.MoneyFormatter) + " " + CyroNor.Utils.LocaleManager.GetString ("MONEY_RUR");
		}
		return "0 "+CyroNor.Utils.LocaleManager.GetString ("MONEY_RUR");
	}

	/// <summary>
	/// Shows RUR when non-zero, otherwise EUR even if that is zero too.
	/// </summary>
	public static string GetPrice(DC_ShopAttrData data) {
		if (data.priceRU != 0) {
			return data.priceRU.ToString (
				"N",
				Global.MoneyFormatter) + " " + CyroNor.Utils.LocaleManager.GetString ("MONEY_RUR");
		} 
		return data.priceEU.ToString (
			"N",
			Global.MoneyFormatter) + " " + CyroNor.Utils.LocaleManager.GetString ("MONEY_EUR");
	}

	public static string GetPriceEUR(int value) {
		return value.ToString (
			"N",
			Global.MoneyFormatter) + " " + CyroNor.Utils.LocaleManager.GetString ("MONEY_EUR");
	}

	public static string GetCarSlotPrice(DC_UserInfo data) {
		return data.carSlotPrice.ToString (
			"N",
			Global.MoneyFormatter) + " " + CyroNor.Utils.LocaleManager.GetString ("MONEY_EUR");
	}

	public static string GetPCS(DC_ShopCar data) {
		return CyroNor.Utils.LocaleManager.GetString ("CARSHOP_PCS").Replace ("%value%", data.amount.ToString());
	}

	/// <summary>
	/// For the "en" locale the value is divided by KM_PER_MILE and truncated, so 200 becomes 124;
	/// other locales show it unchanged. The overloads below apply the same rule.
	/// </summary>
	public static string GetMaxSpeed(DC_ShopCar data) {
		int speed = data.maxSpeed;
		if(AppConfig.locale == "en")
			speed = (int)(speed / Global.KM_PER_MILE);
		return CyroNor.Utils.LocaleManager.GetString ("CARSHOP_SPEED_VALUE").Replace ("%value%", speed.ToString());
	}

	public static string GetMaxSpeed(DC_CarData data) {
		int speed = data.maxSpeed;
		if(AppConfig.locale == "en")
			speed = (int)(speed / Global.KM_PER_MILE);
		return CyroNor.Utils.LocaleManager.GetString ("CARSHOP_SPEED_VALUE").Replace ("%value%", speed.ToString());
	}

	public static string GetMaxSpeedInt(int value) {
		int speed = value;
		if(AppConfig.locale == "en")
			speed = (int)(speed / Global.KM_PER_MILE);
		return CyroNor.Utils.LocaleManager.GetString ("CARSHOP_SPEED_VALUE").Replace ("%value%", speed.ToString());
	}

	public static string GetTimeTo100(DC_ShopCar data) {
		return CyroNor.Utils.LocaleManager.GetString ("CARSHOP_ACCELERATION_VALUE").Replace ("%value%", data.timeTo100kph.ToString());
	}

	/// <summary>
	/// The DC_ShopCar overloads prefix the value with a localized label; the DC_CarData overloads
	/// return the value template alone.
	/// </summary>
	public static string GetEnginePower(DC_ShopCar data) {
		return CyroNor.Utils.LocaleManager.GetString ("SHOP_POWER_LABEL")+" "+CyroNor.Utils.LocaleManager.GetString ("SHOP_POWER_VALUE").Replace ("%value%", data.enginePower.ToString());
	}
	public static string GetEnginePower(DC_CarData data) {
		return CyroNor.Utils.LocaleManager.GetString ("SHOP_POWER_VALUE").Replace("%value%", data.enginePower.ToString());
	}

	public static string GetEngineMoment(DC_ShopCar data) {
		return CyroNor.Utils.LocaleManager.GetString ("SHOP_TORQUE_LABEL")+" "+CyroNor.Utils.LocaleManager.GetString ("SHOP_TORQUE_VALUE").Replace ("%value%", ((int)data.engineMoment).ToString());
	}
	public static string GetEngineMoment(DC_CarData data) {
		return CyroNor.Utils.LocaleManager.GetString ("SHOP_TORQUE_VALUE").Replace ("%value%", ((int)data.engineMoment).ToString());
	}

	public static string GetMass(DC_ShopCar data) {
		return CyroNor.Utils.LocaleManager.GetString ("SHOP_MASS_LABEL") + " "+CyroNor.Utils.LocaleManager.GetString ("SHOP_MASS_VALUE").Replace ("%value%", data.mass.ToString());
	}
	public static string GetMass(DC_CarData data) {
		return CyroNor.Utils.LocaleManager.GetString ("SHOP_MASS_VALUE").Replace ("%value%", data.mass.ToString());
	}
	public static string GetPartProfit(DC_ShopAttrData data) {
		return CyroNor.Utils.LocaleManager.GetString ("UNDERHOOD_ITEM_PROFIT").Replace ("%value%", data.reputation.ToString ("F0"));
	}

	public static string GetPartPower(int grade, DC_ShopAttrData data) {
		var val = CaclGradePower (grade, data);
		return CyroNor.Utils.LocaleManager.GetString ("UNDERHOOD_ITEM_POWER").Replace ("%value%", val.ToString());
	}

	public static string GetPartMass(DC_ShopAttrData data) {
		return CyroNor.Utils.LocaleManager.GetString ("UNDERHOOD_ITEM_WEIGHT").Replace ("%value%", Mathf.Round(data.mass).ToString ());
	}

	/// <summary>
	/// Shifts grade one slot up and caps the index at MAX_GRADE: grade 0 gives 0.6, 1 gives 1.0, 2
	/// and 3 give 1.1, above 3 gives 1, and -1 gives 0.3.
	/// </summary>
	static float CalculateGradeParamCoef(int grade) {
		return grade <= MAX_GRADE ? mGradesParamCoefs [Mathf.Min(grade + 1, MAX_GRADE)] : 1;
	}

	/// <summary>
	/// From grade 2 up, when a tenth of the base power is below Player.UserInfo.grade3minPower, the
	/// result becomes the base power times the grade-1 multiplier plus that minimum. For power 100
	/// and a minimum of 15, grade 2 would be 110, but 10 &lt; 15, so it becomes 100 + 15 = 115.
	/// </summary>
	static int CaclGradePower(int grade, DC_ShopAttrData attrs) {
		float coef = CalculateGradeParamCoef(grade);
		float value = Mathf.Round (attrs.enginePower * coef);
		if (grade >= MAX_GRADE - 1 && (attrs.enginePower * 0.1f) < Player.UserInfo.grade3minPower) {
			var grade_2coef = CalculateGradeParamCoef (1);
			value = Mathf.Round (attrs.enginePower * grade_2coef) + Player.UserInfo.grade3minPower;

		}
		return (int)value;
	}

	/// <summary>
	/// The price comes from the localized integer keyed by rpm; a zero price gives an empty string
	/// instead of "0".
	/// </summary>
	public static string GetBuyRPM(int rpm) {

		var price = CyroNor.Utils.LocaleManager.GetInt ("UNDERHOOD_RPM_PRICE_"+rpm);
		if (price == 0)
			return string.Empty;
		return price.ToString ("N", Global.MoneyFormatter) + " " + CyroNor.Utils.LocaleManager.GetString ("MONEY_EUR");
	}

	/// <summary>
	/// Only a true sale flag touches rootIcon: Lib.RemoveObjects runs on it, then the SaleSign
	/// prefab from Resources is added under it. A false flag leaves rootIcon untouched.
	/// </summary>
	public static void SetSaleIcon(bool sale, Transform rootIcon) {
		if (sale) {
			Lib.RemoveObjects (rootIcon);
			Lib.AddObject (Resources.Load<GameObject> ("Icons/SaleSign"), rootIcon);
		}
	}
}
