/*
 * Holds one set of diesel-engine process readings as a mutable record. Each private field is
 * exposed through a public property with a plain getter and setter. Nothing validates, converts or
 * defaults a value beyond the language's zero values, and no constructor is declared. The property
 * names match column names of the cache table that OBDProcessData builds, but that table stores
 * every reading except SynTime as text.
 */
using System;

namespace DataModel
{
    public class DieselProcessData
    {
        /// <summary>
        /// Like the other string fields, this stays null until a caller assigns it.
        /// </summary>
        private String jylsh;					// 检验流水号

        private String jccs;					// 检测次数

        private String devno;					// 设备编号

        /// <summary>
        /// Holds DateTime.MinValue until assigned, and nothing here tells an unset time from a real
        /// one.
        /// </summary>
        private DateTime syntime;				// 取值时间

        private float velocity;					// 车速

        private float coolanttemp;				// 冷却液温度

        /// <summary>
        /// This is a whole number while the neighbouring readings are float. OBDProcessData
        /// likewise parses its matching column with int.TryParse.
        /// </summary>
        private int enginerev;					// 发动机转速
        private float throttlepositio;			// 加速踏板开度

        private float engineoutputpower;		// 发动机输出功率

        private float chargeairpressur;			// 进气系统压力

        /// <summary>
        /// This field is declared int. OBDProcessData parses the same-named column with
        /// double.TryParse, so text such as 12.5 keeps its fraction in the cache and needs a
        /// conversion before it can be put here.
        /// </summary>
        private int fuelconsumptio;				// 怠速烟度排放物浓度

        private int noxconcentration;			// 尾气后处理系统NOx浓度

        private int ureainjectionvolume;		// 单次尿素喷射量

        private float egt;						// 排气温度

        private int dpfdifferentialpressure;	// DPF压差

        private int egrposition;				// EGR阀门开度

        private float fueldeliverypressure;		// 燃料压力

        private String dtc;						// 故障码

        private String dtcmsg;					// 故障码描述

        /// <summary>
        /// This is int here, while OBDProcessData parses FaultMileage as float before caching it as
        /// text.
        /// </summary>
        private int faultmileage;				// 故障总里程

        public string JYLSH
        {
            get { return jylsh; }
            set { jylsh = value; }
        }
        public string JCCS
        {
            get { return jccs; }
            set { jccs = value; }
        }
        public string Devno
        {
            get { return devno; }
            set { devno = value; }
        }
        public DateTime SynTime
        {
            get { return syntime; }
            set { syntime = value; }
        }
        public float Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        public float CoolantTemp
        {
            get { return coolanttemp; }
            set { coolanttemp = value; }
        }
        public int EngineRev
        {
            get { return enginerev; }
            set { enginerev = value; }
        }
        public float ThrottlePositio
        {
            get { return throttlepositio; }
            set { throttlepositio = value; }
        }
        public float EngineOutputPower
        {
            get { return engineoutputpower; }
            set { engineoutputpower = value; }
        }
        public float ChargeAirPressur
        {
            get { return chargeairpressur; }
            set { chargeairpressur = value; }
        }
        public int FuelConsumptio
        {
            get { return fuelconsumptio; }
            set { fuelconsumptio = value; }
        }
        public int NOXConcentration
        {
            get { return noxconcentration; }
            set { noxconcentration = value; }
        }
        public int UreaInjectionVolume
        {
            get { return ureainjectionvolume; }
            set { ureainjectionvolume = value; }
        }
        public float EGT
        {
            get { return egt; }
            set { egt = value; }
        }
        public int DPFDifferentialPressure
        {
            get { return dpfdifferentialpressure; }
            set { dpfdifferentialpressure = value; }
        }
        public int EGRPosition
        {
            get { return egrposition; }
            set { egrposition = value; }
        }
        public float FuelDeliveryPressure
        {
            get { return fueldeliverypressure; }
            set { fueldeliverypressure = value; }
        }
        public string DTC
        {
            get { return dtc; }
            set { dtc = value; }
        }
        public string DTCMsg
        {
            get { return dtcmsg; }
            set { dtcmsg = value; }
        }
        public int FaultMileage
        {
            get { return faultmileage; }
            set { faultmileage = value; }
        }
    }
}
