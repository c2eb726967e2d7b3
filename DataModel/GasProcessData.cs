/*
 * Holds one set of gasoline-style process readings as a mutable record. It has one public
 * getter/setter property per private field and no validation, conversion or constructor logic. The
 * reading fields are the same ones that OBDProcessData caches on its Q path, and the property
 * names match those cache columns.
 */
using System;

namespace DataModel
{
    public class GasProcessData
    {
        private String jylsh;				// 检验流水号

        private String jccs;				// 检测次数

        private String devno;				// 设备编号

        private DateTime syntime;			// 取值时间

        private float velocity;				// 车速

        private float coolanttemp;		// 冷却液温度

        private int enginerev;				// 发动机转速

        /// <summary>
        /// This is int, although OBDProcessData parses this column with double.TryParse and keeps
        /// it as text.
        /// </summary>
        private int solartermdoorposition;	// 节气门位置传感器

        private int calculationload;		// 计算负荷值

        /// <summary>
        /// Double rather than float, matching the double.TryParse that the cache applies to
        /// AirCoefficient.
        /// </summary>
        private Double aircoefficient;		// 过量空气系数

        /// <summary>
        /// The cache column is also named M. The writer there stores "0" when the incoming text
        /// does not parse, whereas this field defaults to 0.0 only because it is never assigned.
        /// </summary>
        private Double m;					// 累计行驶里程

        private String dtc;					// 故障码

        private String dtcmsg;				// 故障码描述

        private int faultmileage;			// 故障总里程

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
        public int SolarTermDoorPosition
        {
            get { return solartermdoorposition; }
            set { solartermdoorposition = value; }
        }
        public int CalculationLoad
        {
            get { return calculationload; }
            set { calculationload = value; }
        }
        public Double AirCoefficient
        {
            get { return aircoefficient; }
            set { aircoefficient = value; }
        }
        public Double M
        {
            get { return m; }
            set { m = value; }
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
