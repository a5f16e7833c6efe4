using System;
using System.Data;
using System.Globalization;
using System.Linq;
using PelbeRex.Apex;

namespace PelbeRex.Core
{
    /// <summary>
    /// Distribution provider.
    /// </summary>

    public class DistributionProvider
    {
        private Scenario m_Scenario = null;
        private RandomGenerator m_RandomGenerator = null;

        private DistributionValueCollection m_DistributionValues = new DistributionValueCollection();
        private ExternalVariableValueCollection m_ExternalVariableValues = new ExternalVariableValueCollection();
        private int m_BetaId;
        private int m_GammaId;
        private int m_NormalId;
        private int m_UniformId;
        private int m_UniformIntId;
        private DistributionValueMap m_DistributionMap = null;
        private ExternalVariableValueMap m_ExternalValueMap = null;

        /// <summary>
        /// DistributionProvider
        /// </summary>
        /// <param name="scenario"></param>
        /// <param name="randomGenerator"></param>
        /// 
        public DistributionProvider(Scenario scenario, RandomGenerator randomGenerator)
        {
            this.Construct(scenario, randomGenerator);
        }

        /// <summary>
        /// Scenario
        /// </summary>
        /// 
        public Scenario Scenario
        {
            get { return m_Scenario; }
        }

        /// <summary>
        /// ExternalVariableValues
        /// </summary>
        /// 
        public ExternalVariableValueCollection ExternalVariableValues
        {
            get { return m_ExternalVariableValues; }
        }

        /// <summary>
        /// RandomGenerator
        /// </summary>
        /// 
        public RandomGenerator RandomGenerator
        {
            get { return m_RandomGenerator; }
        }

        private void Construct(Scenario scenario, RandomGenerator randomGenerator)
        {
            if (scenario == null) CoreShared.ThrowArgumentException("The scenario is not valid.");
            if (randomGenerator == null) CoreShared.ThrowArgumentException("The random generator is not valid.");

            m_Scenario = scenario;
            m_RandomGenerator = randomGenerator;

            // Distribution type ids must be loaded first, because Validate, called while loading
            // the values, compares against them.
            this.ConstructDistributionTypes();
            // The maps are built only after both collections are fully loaded and validated, so
            // they never hold a value that failed validation.
            this.ConstructDistrubtionValues();
            this.ConstructExternalVariableValues();
            this.ConstructDistributionValueMap();
            this.ConstructExternalVariableValueMap();
        }

        /// <summary>
        /// IsKnownDistributionTypeId
        /// </summary>
        /// <param name="distributionTypeId"></param>
        /// <returns></returns>
        /// 
        public bool IsKnownDistributionTypeId(int distributionTypeId)
        {
            return (distributionTypeId == m_BetaId) || (distributionTypeId == m_GammaId) || (distributionTypeId == m_NormalId) || (distributionTypeId == m_UniformId) || (distributionTypeId == m_UniformIntId);
        }

        /// <summary>
        /// Ids are matched by exact display name. A type whose name is missing from the sheet keeps
        /// its id at 0.
        /// </summary>
        private void ConstructDistributionTypes()
        {
            // Collaterize ids with names for known distribution types

            var dataSheet = m_Scenario.Project.GetDataSheet("core_DistributionType");

            foreach (DataRow row in dataSheet.GetData().Rows)
            {
                // Deleted rows still appear in the table, but reading their fields would throw, so
                // they are skipped.
                if (row.RowState == DataRowState.Deleted) continue;

                var id = Convert.ToInt32(row[dataSheet.ValueMember], CultureInfo.InvariantCulture);
                var name = Convert.ToString(row[dataSheet.DisplayMember], CultureInfo.InvariantCulture);

                if (name == "Beta") 
                {
                    m_BetaId = id;
                } 
                else if (name == "Gamma") 
                {
                    m_GammaId = id;
                }
                else if (name == "Normal")
                {
                    m_NormalId = id;
                }
                else if (name == "Uniform")
                {
                    m_UniformId = id;
                }
                else if (name == "Uniform Integer")
                {
                    m_UniformIntId = id;
                }
            }
        }

        private void ConstructDistrubtionValues()
        {
            var dataSheet = m_Scenario.GetDataSheet("core_DistributionValue");

            foreach (DataRow row in dataSheet.GetData().Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;

                try
                {
                    var valueDistributionFrequency = (DistributionFrequency?)null;

                    if (row["ValueDistributionFrequency"] != DBNull.Value)
                    {
                        // The double cast is needed because unboxing must match the stored type
                        // exactly, and the column holds Int64. Casting straight to the enum would
                        // throw.
                        valueDistributionFrequency = (DistributionFrequency)(long)row["ValueDistributionFrequency"];
                    }

                    var distributionValue = new DistributionValue
                    (
                        CoreShared.GetNullableInt(row, "Iteration"),
                        CoreShared.GetNullableInt(row, "Timestep"),
                        Convert.ToInt32(row["DistributionTypeId"], CultureInfo.InvariantCulture),
                        CoreShared.GetNullableInt(row, "ExternalVariableTypeId"),
                        CoreShared.GetNullableDouble(row, "ExternalVariableMin"),
                        CoreShared.GetNullableDouble(row, "ExternalVariableMax"),
                        CoreShared.GetNullableDouble(row, "Value"),
                        CoreShared.GetNullableInt(row, "ValueDistributionTypeId"),
                        valueDistributionFrequency,
                        CoreShared.GetNullableDouble(row, "ValueDistributionSD"),
                        CoreShared.GetNullableDouble(row, "ValueDistributionMin"),
                        CoreShared.GetNullableDouble(row, "ValueDistributionMax"),
                        CoreShared.GetNullableDouble(row, "ValueDistributionRelativeFrequency")
                    );

                    // Every row is validated before it is added, so any row that later reaches
                    // sampling already has the parameters its distribution type requires.
                    this.Validate(distributionValue.ValueDistributionTypeId, distributionValue.Value, distributionValue.ValueDistributionSD, distributionValue.ValueDistributionMin, distributionValue.ValueDistributionMax);
                    m_DistributionValues.Add(distributionValue);
                }
                catch (Exception exception)
                {
                    // Any failure in a row, including a bad cast or a validation error, is
                    // rethrown with the sheet name prefixed, for example "Distributions -> The
                    // mean is required...". Loading stops at the first bad row.
                    CoreShared.ThrowArgumentException(dataSheet.DisplayName + " -> " + exception.Message);
                }
            }
        }

        private void ConstructExternalVariableValues()
        {
            var dataSheet = m_Scenario.GetDataSheet("core_ExternalVariableValue");

            foreach (DataRow row in dataSheet.GetData().Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;

                try
                {
                    var distributionFrequency = (DistributionFrequency?)null;

                    if (row["DistributionFrequency"] != DBNull.Value)
                    {
                        distributionFrequency = (DistributionFrequency)(long)row["DistributionFrequency"];
                    }

                    var externalVariableValue = new ExternalVariableValue
                    (
                        CoreShared.GetNullableInt(row, "Iteration"),
                        CoreShared.GetNullableInt(row, "Timestep"),
                        Convert.ToInt32(row["ExternalVariableTypeId"], CultureInfo.InvariantCulture),
                        CoreShared.GetNullableDouble(row, "ExternalVariableValue"),
                        CoreShared.GetNullableInt(row, "DistributionTypeId"),
                        distributionFrequency,
                        CoreShared.GetNullableDouble(row, "DistributionSD"),
                        CoreShared.GetNullableDouble(row, "DistributionMin"),
                        CoreShared.GetNullableDouble(row, "DistributionMax")
                    );

                    // This uses the same rules as distribution values. Here the variable value
                    // plays the role of the mean.
                    this.Validate(externalVariableValue.DistributionTypeId, externalVariableValue.VariableValue, externalVariableValue.DistributionSD, externalVariableValue.DistributionMin, externalVariableValue.DistributionMax);
                    m_ExternalVariableValues.Add(externalVariableValue);
                }
                catch (Exception exception)
                {
                    CoreShared.ThrowArgumentException(dataSheet.DisplayName + " -> " + exception.Message);
                }
            }
        }

        /// <summary>
        /// This groups values by distribution type and then by iteration and timestep, so sampling
        /// does not have to scan the whole collection.
        /// </summary>
        private void ConstructDistributionValueMap()
        {
            m_DistributionMap = new DistributionValueMap();

            foreach (DistributionValue value in m_DistributionValues)
            {
                m_DistributionMap.AddValue(value);
            }
        }

        private void ConstructExternalVariableValueMap()
        {
            m_ExternalValueMap = new ExternalVariableValueMap();

            foreach (ExternalVariableValue value in m_ExternalVariableValues)
            {
                m_ExternalValueMap.AddValue(value);
            }
        }

        private string DistributionTypeNameLookup(int distributionTypeId)
        {
            var dataSheet = m_Scenario.Project.GetDataSheet("core_DistributionType");

            return dataSheet.ValidationTable.GetDisplayName(distributionTypeId);
        }

        /// <summary>
        /// Every validation failure goes through here, so the message always shows all five
        /// parameters. Missing values appear as "NULL" and present values use four decimals, for
        /// example 2.5 becomes "2.5000".
        /// </summary>
        private void ThrowValidationException(string message, int? distributionTypeId, double? distributionMean, double? distributionSD, double? distributionMinimum, double? distributionMaximum)
        {
            var distributionName = "N/A";

            var meanString = "NULL";
            var sdString = "NULL";
            var minimumString = "NULL";
            var maximumString = "NULL";

            // Ids of 0 or less are not looked up, so a row with an invalid type id still gets a
            // message, showing "N/A".
            if (distributionTypeId.HasValue && distributionTypeId.Value > 0) distributionName = this.DistributionTypeNameLookup(distributionTypeId.Value);

            if (distributionMean.HasValue) meanString = distributionMean.Value.ToString("N4", CultureInfo.InvariantCulture);
            if (distributionSD.HasValue) sdString = distributionSD.Value.ToString("N4", CultureInfo.InvariantCulture);
            if (distributionMinimum.HasValue) minimumString = distributionMinimum.Value.ToString("N4", CultureInfo.InvariantCulture);
            if (distributionMaximum.HasValue) maximumString = distributionMaximum.Value.ToString("N4", CultureInfo.InvariantCulture);

            CoreShared.ThrowArgumentException(string.Format(CultureInfo.InvariantCulture, "Distribution: {0} -> (Mean {1}, SD {2}, Min {3}, Max {4}): {5}", distributionName, meanString, sdString, minimumString, maximumString, message));
        }

        /// <summary>
        /// Samples a new value from the specified distribution and optional min and max bounds.
        /// </summary>
        /// <param name="distributionTypeId">The type of distribution to sample from.</param>
        /// <param name="distributionMean">
        /// By default, this is the mean of the specified distribution. This parameter may be Null for distributions
        /// of type "Uniform" or "Uniform Integer".
        /// </param>
        /// <param name="distributionSD">
        /// By default, this is the standard deviation of the specified distribution. This parameter may be Null for
        /// distributions of type "Uniform" or "Uniform Integer".
        /// </param>
        /// <param name="distributionMinimum">
        /// By default, this is the minimum value of the specified distribution. This parameter is required for
        /// distributions of type "Uniform" or "Uniform Integer" and optional for all others.
        /// </param>
        /// <param name="distributionMaximum">
        /// By default, this is the maximum value of the specified distribution. This parameter is required for
        /// distributions of type "Uniform" or "Uniform Integer" and optional for all others.
        /// </param>
        /// <param name="iteration">
        /// Enables the retrieval of distribution and external variable values that are iteration-specific.
        /// </param>
        /// <param name="timestep">
        /// Enables the retrieval of values that are timestep-specific.
        /// </param>
        /// <returns>
        /// Returns a new sampled value from the specified distribution and optional min max bounds.
        /// </returns>
        /// 
        public double Sample(int distributionTypeId, double? distributionMean, double? distributionSD, double? distributionMinimum, double? distributionMaximum, int iteration, int timestep)
        {
            // Any id that is not one of the five built-in types is treated as a user-defined
            // distribution, backed by rows in the distribution value sheet.
            if (this.IsKnownDistributionTypeId(distributionTypeId))
            {
                return this.SampleKnownDistribution(distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
            }
            else
            {
                return this.SampleUserDistribution(distributionTypeId, iteration, timestep);
            }
        }

        private double SampleUserDistribution(int distributionTypeId, int iteration, int timestep)
        {
            var values = m_DistributionMap.GetValues(distributionTypeId, iteration, timestep);

            if (values == null)
            {
                // This throws when neither the type nor its iteration and timestep slot has any
                // values.
                CoreShared.ThrowInvalidOperationException("Attempted to sample from a distribution that has no corresponding distribution values in the scenario.  More information:\r\nType={0}, Iteration={1}, Timestep={2}", this.DistributionTypeNameLookup(distributionTypeId), iteration, timestep);
            }

            return this.SampleUserDistribution(values, distributionTypeId, iteration, timestep);
        }

        /// <summary>
        /// Samples a value from the specified collection of user distribution values.
        /// </summary>
        /// <param name="values">The distribution values to sample from.</param>
        /// <param name="distributionTypeId">The type of distribution to sample from.</param>
        /// <param name="iteration">The current iteration.</param>
        /// <param name="timestep">The current timestep.</param>
        /// <returns>A sampled value.</returns>
        /// 
        public double SampleUserDistribution(DistributionValueCollection values, int distributionTypeId, int iteration, int timestep)
        {
            // Values bound to an external variable take part only while that variable's current
            // value lies within their min and max.
            var filteredValues = this.FilterExternalVariableValues(values, distributionTypeId, iteration, timestep);

            // When every value is filtered out, this returns 1.0 rather than throwing. Callers get
            // a neutral value, not an error.
            if (filteredValues.Count == 0) return 1.0;

            DistributionValue sample = null;

            // With exactly one candidate, no random number is drawn, so the generator's sequence
            // does not advance here.
            if (filteredValues.Count == 1)
            {
                sample = filteredValues.First();
            }
            else
            {
                sample = this.SelectFromMultiple(filteredValues);
            }

            // A value with its own distribution type is redrawn on every call. Without one, it
            // returns the value fixed by Initialize or by the last Sample.
            if (sample.ValueDistributionTypeId.HasValue)
            {
                return this.SampleKnownDistribution(sample.ValueDistributionTypeId.Value, sample.Value, sample.ValueDistributionSD, sample.ValueDistributionMin, sample.ValueDistributionMax);
            }
            else
            {
                // This throws if Initialize was never called, because CurrentValue would still be
                // null.
                return sample.CurrentValue.Value;
            }
        }

        /// <summary>
        /// Samples a value from one of the built-in distribution types.
        /// </summary>
        /// <param name="distributionTypeId">The type of distribution to sample from.</param>
        /// <param name="distributionMean">The mean of the distribution.</param>
        /// <param name="distributionSD">The standard deviation of the distribution.</param>
        /// <param name="distributionMinimum">The minimum of the distribution.</param>
        /// <param name="distributionMaximum">The maximum of the distribution.</param>
        /// <returns>A sampled value.</returns>
        /// 
        public double SampleKnownDistribution(int distributionTypeId, double? distributionMean, double? distributionSD, double? distributionMinimum, double? distributionMaximum)
        {
            if (distributionTypeId == m_BetaId)
            {
                // Beta needs all four parameters. Validate ensures this for rows loaded from the
                // scenario.
                return m_RandomGenerator.GetRandomBeta(distributionMean.Value, distributionSD.Value, distributionMinimum.Value, distributionMaximum.Value);
            }
            else if (distributionTypeId == m_GammaId)
            {
                // Gamma and Normal take optional bounds, so min and max are passed as nullable
                // values.
                return m_RandomGenerator.GetRandomGamma(distributionMean.Value, distributionSD.Value, distributionMinimum, distributionMaximum);
            }
            else if (distributionTypeId == m_NormalId)
            {
                return m_RandomGenerator.GetRandomNormal(distributionMean.Value, distributionSD.Value, distributionMinimum, distributionMaximum);
            }
            else if (distributionTypeId == m_UniformId)
            {
                return m_RandomGenerator.GetUniformDouble(distributionMinimum.Value, distributionMaximum.Value);
            }
            else
            {
                // Rounding uses AwayFromZero, so a draw of 2.5 gives 3 and -2.5 gives -3, not
                // banker's rounding to 2 and -2. The ends of the range therefore get roughly half
                // the weight of inner integers.
                return Math.Round(m_RandomGenerator.GetUniformDouble(distributionMinimum.Value, distributionMaximum.Value), 0, MidpointRounding.AwayFromZero);
            }
        }

        private DistributionValueCollection FilterExternalVariableValues(DistributionValueCollection values, int distributionTypeId, int iteration, int timestep)
        {
            var filteredValues = new DistributionValueCollection();

            foreach (var value in values)
            {
                if (value.ExternalVariableTypeId.HasValue == false)
                {
                    filteredValues.Add(value);
                }
                else
                {
                    // The external value is looked up by iteration and timestep, so the same
                    // distribution value can pass in one timestep and fail in another.
                    var externalValue = m_ExternalValueMap.GetValue(value.ExternalVariableTypeId.Value, iteration, timestep);

                    if (externalValue == null)
                    {
                        // A distribution value that names an external variable requires that
                        // variable to have values for the current iteration and timestep.
                        CoreShared.ThrowInvalidOperationException("Attempted to sample from a distribution that has no corresponding external variable values in the scenario.  More information:\r\nType={0}, Iteration={1}, Timestep={2}", this.DistributionTypeNameLookup(distributionTypeId), iteration, timestep);
                    }

                    // Both bounds are inclusive. An unset min or max defaults to Double.MinValue
                    // or Double.MaxValue, which leaves that side open.
                    if ((externalValue.CurrentValue >= value.ExternalVariableMin) && (externalValue.CurrentValue <= value.ExternalVariableMax))
                    {
                        filteredValues.Add(value);
                    }
                }
            }

            return filteredValues;
        }

        /// <summary>
        /// This is weighted selection by relative frequency. For example, frequencies 1 and 3 give
        /// proportions 0.25 and 0.75 and cumulative amounts 0.25 and 1.0, so a random number of 0.6
        /// picks the second value.
        /// </summary>
        private DistributionValue SelectFromMultiple(DistributionValueCollection values)
        {
            // Sum frequency values to get total frequency

            var sum = 0.0;

            foreach (var value in values)
            {
                sum = sum + value.ValueDistributionRelativeFrequency;
            }

            // Calculate proportion from frequency values

            foreach (var value in values)
            {
                // Proportion and CumulativeAmount are stored on the shared value objects, so each
                // call overwrites what the previous call left.
                value.Proportion = value.ValueDistributionRelativeFrequency / sum;
            }

            // Calculate cumulative values from proportion values

            double? cumulativeSum = null;

            foreach (var value in values)
            {
                if (cumulativeSum == null)
                {
                    cumulativeSum = value.Proportion;
                }
                else
                {
                    cumulativeSum = cumulativeSum + value.Proportion;
                }

                value.CumulativeAmount = cumulativeSum.Value;
            }

            // Get a random value and loop through distribution values until
            // we can select one based on cumulative size in comparison to
            // the random number

            var randomNumber = m_RandomGenerator.GetNextDouble();

            for (int i = 0; i < values.Count; i++)
            {
                var value = values[i];

                // The comparison is <=, so a random number exactly on a boundary selects the
                // earlier value.
                if (randomNumber <= value.CumulativeAmount)
                {
                    return value;
                }
            }

            // This is reached only if no cumulative amount reaches the random number.
            CoreShared.ThrowInvalidOperationException("Could not find distribution value!");

            return null;
        }

        /// <summary>
        /// Initializes all external variable values in this scenario. This function enables the external
        /// variables to be sampled over the course of the scenario.
        /// </summary>
        /// 
        public void InitializeExternalVariableValues()
        {
            // This must run before any sampling of distribution values that are filtered by
            // external variables, because the filter reads each variable's CurrentValue.
            foreach (var externalValue in m_ExternalVariableValues)
            {
                externalValue.Initialize(this);
            }
        }

        /// <summary>
        /// Samples all external variable values in this scenario that have a distribution frequency
        /// value equal to that specified and iteration and timestep values equal to those specified.
        /// </summary>
        /// <param name="iteration">
        /// The numeric iteration value.
        /// </param>
        /// <param name="timestep">
        /// The numeric timestep value.
        /// </param>
        /// <param name="frequency">
        /// The <c>DistributionFrequency</c>.
        /// </param>
        /// 
        public void SampleExternalVariableValues(int iteration, int timestep, DistributionFrequency frequency)
        {
            // Each value decides for itself whether this frequency applies. Values marked Always
            // are redrawn on every call.
            foreach (var externalValue in m_ExternalVariableValues)
            {
                externalValue.Sample(iteration, timestep, this, frequency);
            }
        }

        /// <summary>
        /// Initializes all distribution values in this scenario. This function must be called
        /// before using the <c>Sample</c> method and enables the distribution values to be
        /// sampled over the course of the scenario.
        /// </summary>
        /// 
        public void InitializeDistributionValues()
        {
            foreach (var value in m_DistributionValues)
            {
                value.Initialize(this);
            }
        }

        /// <summary>
        /// Samples all distribution values in this scenario that have a distribution frequency
        /// value equal to that specified and iteration and timestep values equal to those specified.
        /// </summary>
        /// <param name="iteration">
        /// The numeric iteration value.
        /// </param>
        /// <param name="timestep">
        /// The numeric timestep value.
        /// </param>
        /// <param name="frequency">
        /// The <c>DistributionFrequency</c>.
        /// </param>
        /// 
        public void SampleDistributionValues(int iteration, int timestep, DistributionFrequency frequency)
        {
            // Values without a distribution type keep the value set by Initialize.
            foreach (var value in m_DistributionValues)
            {
                value.Sample(iteration, timestep, this, frequency);
            }
        }

        /// <summary>
        /// Performs validation on a distribution type with associated parameters.
        /// </summary>
        /// <param name="distributionTypeId">
        /// The identification number of the distribution type to validate.
        /// </param>
        /// <param name="distributionMean">
        /// The mean (or value) associated with the distribution type to validate.
        /// </param>
        /// <param name="distributionSD">
        /// The standard deviation associated with the distribution type to validate.
        /// </param>
        /// <param name="distributionMinimum">
        /// The minimum associated with the distribution type to validate.
        /// </param>
        /// <param name="distributionMaximum">
        /// The maximum associated with the distribution type to validate.
        /// </param>
        /// 
        public void Validate(int? distributionTypeId, double? distributionMean, double? distributionSD, double? distributionMinimum, double? distributionMaximum)
        {
            // Without a distribution type, a mean value is required

            if (!distributionTypeId.HasValue)
            {
                if (!distributionMean.HasValue)
                {
                    this.ThrowValidationException("The mean is required if a distribution type is not specified.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                return;
            }

            // Ids of 0 or less are rejected. This also catches rows that point to a built-in type
            // whose id was never found by name and so stayed 0.
            if (distributionTypeId.Value <= 0)
            {
                this.ThrowValidationException("The distribution type Id is not valid.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
            }

            // This general range check runs for every typed distribution, including user-defined
            // types, which have no other checks below.
            if ((distributionMinimum != null) && (distributionMaximum != null) && (distributionMaximum < distributionMinimum))
            {
                this.ThrowValidationException("The maximum cannot be less than the minimum.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
            }

            // Exception for Beta distributions
            if ((distributionTypeId != null) && (distributionTypeId.Value == m_BetaId))
            {
                // Beta has the strictest rules: all four parameters are required, and the mean
                // must lie within a non-empty range.
                if (distributionMean == null)
                {
                    this.ThrowValidationException("A mean value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionSD == null)
                {
                    this.ThrowValidationException("A standard deviation is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionMinimum == null)
                {
                    this.ThrowValidationException("A minimum value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionMaximum == null)
                {
                    this.ThrowValidationException("A maximum value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionSD <= 0.0)
                {
                    this.ThrowValidationException("The standard deviation must be greater than 0.0.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionMean < distributionMinimum)
                {
                    this.ThrowValidationException("The mean cannot be less than the minimum.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionMean > distributionMaximum)
                {
                    this.ThrowValidationException("The mean cannot be greater than the maximum.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                // Unlike the other types, Beta rejects min equal to max, for example min 1 and max
                // 1, since the range would be empty.
                if (distributionMaximum <= distributionMinimum)
                {
                    this.ThrowValidationException("The maximum cannot be less than or equal to the minimum.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                // This runs last, once all parameters are known to be present. Even then, the
                // generator can reject an SD that is too large for the given mean and range.
                if (m_RandomGenerator.CanGetRandomBeta(distributionMean.Value, distributionSD.Value, distributionMinimum.Value, distributionMaximum.Value) == false)
                {
                    this.ThrowValidationException("The standard deviation is too large given the specified mean, min and max.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                return;
            }

            // Exception for Gamma distributions
            if ((distributionTypeId != null) && (distributionTypeId.Value == m_GammaId))
            {
                if (distributionMean == null)
                {
                    this.ThrowValidationException("A mean value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionSD == null)
                {
                    this.ThrowValidationException("A standard deviation is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                // Gamma requires a positive mean. Its bounds are optional, but when both are
                // given, the mean must lie within them.
                if (distributionMean <= 0.0)
                {
                    this.ThrowValidationException("The mean must be greater than 0.0.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionSD <= 0.0)
                {
                    this.ThrowValidationException("The standard deviation must be greater than 0.0.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if ((distributionMinimum != null) && (distributionMaximum != null))
                {
                    if (distributionMaximum < distributionMinimum)
                    {
                        this.ThrowValidationException("The minimum value cannot be greater than the maximum value.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                    }

                    if (distributionMean < distributionMinimum)
                    {
                        this.ThrowValidationException("The mean cannot be less than the minimum value.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                    }

                    if (distributionMean > distributionMaximum)
                    {
                        this.ThrowValidationException("The mean cannot be greater than the maximum value.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                    }
                }

                return;
            }

            // Exception for Normal distributions
            if ((distributionTypeId != null) && (distributionTypeId.Value == m_NormalId))
            {
                if (distributionMean == null)
                {
                    this.ThrowValidationException("A mean value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionSD == null)
                {
                    this.ThrowValidationException("A standard deviation is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionSD <= 0.0)
                {
                    this.ThrowValidationException("The standard deviation must be greater than 0.0.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                // The mean of a Normal is not checked against the bounds. Only the order of min
                // and max matters.
                if ((distributionMinimum != null) && (distributionMaximum != null))
                {
                    if (distributionMaximum < distributionMinimum)
                    {
                        this.ThrowValidationException("The minimum value cannot be greater than the maximum value.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                    }
                }

                return;
            }

            // Exception for Uniform distributions
            if ((distributionTypeId != null) && (distributionTypeId.Value == m_UniformId))
            {
                // Uniform and Uniform Integer ignore the mean and SD and need only the bounds. Min
                // equal to max is allowed.
                if (distributionMinimum == null)
                {
                    this.ThrowValidationException("A minimum value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionMaximum == null)
                {
                    this.ThrowValidationException("A maximum value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionMaximum < distributionMinimum)
                {
                    this.ThrowValidationException("The minimum value cannot be greater than the maximum value.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                return;
            }

            // Exception for Uniform Integer distributions
            if ((distributionTypeId != null) && (distributionTypeId.Value == m_UniformIntId))
            {
                if (distributionMinimum == null)
                {
                    this.ThrowValidationException("A minimum value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionMaximum == null)
                {
                    this.ThrowValidationException("A maximum value is required.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                if (distributionMaximum < distributionMinimum)
                {
                    this.ThrowValidationException("The minimum value cannot be greater than the maximum value.", distributionTypeId, distributionMean, distributionSD, distributionMinimum, distributionMaximum);
                }

                return;
            }
        }
    }

    /// <summary>
    /// Represents a distribution value (includes information for determining which values are available for
    /// sampling and properties for retrieving the current sample).
    /// </summary>

    public class DistributionValue
    {
        /// <summary>
        /// Iteration and timestep may be null. They form the second-level key in the distribution
        /// value map.
        /// </summary>
        private readonly int? m_Iteration = null;
        private readonly int? m_Timestep = null;
        private readonly int m_DistributionTypeId = -1;
        private readonly int? m_ExternalVariableTypeId = null;
        /// <summary>
        /// These defaults leave the external variable filter unbounded on any side the row leaves
        /// empty.
        /// </summary>
        private double m_ExternalVariableMin = Double.MinValue;
        private double m_ExternalVariableMax = Double.MaxValue;
        private readonly double? m_Value = null;
        private readonly int? m_ValueDistributionTypeId = null;
        private readonly double? m_ValueDistributionSD = null;
        private readonly double? m_ValueDistributionMin = null;
        private readonly double? m_ValueDistributionMax = null;
        private double? m_CurrentValue = null;
        /// <summary>
        /// A missing relative frequency counts as 1.0, so rows without weights are chosen with
        /// equal probability.
        /// </summary>
        private double m_ValueDistributionRelativeFrequency = 1.0;
        private double m_CumulativeAmount;
        private double m_Proportion;
        /// <summary>
        /// Always means the value is redrawn on every Sample call, whatever frequency is passed.
        /// </summary>
        private DistributionFrequency m_ValueDistributionFrequency = DistributionFrequency.Always;

        /// <summary>
        /// Represents a distribution value.
        /// </summary>
        /// <param name="iteration">
        /// Enables the retrieval of distribution and external variable values that are
        /// iteration-specific.
        /// </param>
        /// <param name="timestep">
        /// Enables the retrieval of values that are timestep-specific.
        /// </param>
        /// <param name="distributionTypeId">
        /// The identification number of the assocated distribution type.
        /// </param>
        /// <param name="externalVariableTypeId">
        /// The identification number of the assocated external variable type.
        /// </param>
        /// <param name="externalVariableMin">
        /// The associated minimum for the external variable value.
        /// </param>
        /// <param name="externalVariableMax">
        /// The associated maximum for the external variable value.
        /// </param>
        /// <param name="value">
        /// The associated value.
        /// </param>
        /// <param name="valueDistributionType">
        /// The identification number of the distribution type for the value.
        /// </param>
        /// <param name="valueDistributionFrequency">
        /// The associated <c>DistributionFrequency</c>.
        /// </param>
        /// <param name="valueDistributionSD">
        /// The standard deviation for the value distribution.
        /// </param>
        /// <param name="valueDistributionMin">
        /// The minimum value for the value distribution.
        /// </param>
        /// <param name="valueDistributionMax">
        /// The maximum value for the value distribution.
        /// </param>
        /// <param name="valueDistributionRelativeFrequency">
        /// The relative frequency of the value distribution.
        /// </param>
        /// 
        public DistributionValue(int? iteration, int? timestep, int distributionTypeId, int? externalVariableTypeId, double? externalVariableMin, double? externalVariableMax, double? value, int? valueDistributionType, DistributionFrequency? valueDistributionFrequency, double? valueDistributionSD, double? valueDistributionMin, double? valueDistributionMax, double? valueDistributionRelativeFrequency)
        {
            m_Iteration = iteration;
            m_Timestep = timestep;
            m_DistributionTypeId = distributionTypeId;
            m_ExternalVariableTypeId = externalVariableTypeId;
            m_Value = value;
            m_ValueDistributionSD = valueDistributionSD;
            m_ValueDistributionMin = valueDistributionMin;
            m_ValueDistributionMax = valueDistributionMax;
            m_ValueDistributionTypeId = valueDistributionType;

            // Nulls keep the defaults above, so the min and max properties never return null even
            // though they are declared nullable.
            if (externalVariableMin != null) m_ExternalVariableMin = (double)externalVariableMin;
            if (externalVariableMax != null) m_ExternalVariableMax = (double)externalVariableMax;
            if (valueDistributionFrequency != null) m_ValueDistributionFrequency = (DistributionFrequency)valueDistributionFrequency;
            if (valueDistributionRelativeFrequency != null) m_ValueDistributionRelativeFrequency = (double)valueDistributionRelativeFrequency;
        }

        /// <summary>
        /// Iteration
        /// </summary>
        ///
        public int? Iteration
        {
            get { return m_Iteration; }
        }

        /// <summary>
        /// Timestep
        /// </summary>
        /// 
        public int? Timestep
        {
            get { return m_Timestep; }
        }

        /// <summary>
        /// DistributionTypeId
        /// </summary>
        /// 
        public int DistributionTypeId
        {
            get { return m_DistributionTypeId; }
        }

        /// <summary>
        /// ExternalVariableTypeId
        /// </summary>
        /// 
        public int? ExternalVariableTypeId
        {
            get { return m_ExternalVariableTypeId; }
        }

        /// <summary>
        /// ExternalVariableMin
        /// </summary>
        /// 
        public double? ExternalVariableMin
        {
            get { return m_ExternalVariableMin; }
        }

        /// <summary>
        /// ExternalVariableMax
        /// </summary>
        /// 
        public double? ExternalVariableMax
        {
            get { return m_ExternalVariableMax; }
        }

        /// <summary>
        /// Value
        /// </summary>
        /// 
        public double? Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// ValueDistributionTypeId
        /// </summary>
        /// 
        public int? ValueDistributionTypeId
        {
            get { return m_ValueDistributionTypeId; }
        }

        /// <summary>
        /// ValueDistributionSD
        /// </summary>
        /// 
        public double? ValueDistributionSD
        {
            get { return m_ValueDistributionSD; }
        }

        /// <summary>
        /// ValueDistributionMin
        /// </summary>
        /// 
        public double? ValueDistributionMin
        {
            get { return m_ValueDistributionMin; }
        }

        /// <summary>
        /// ValueDistributionMax
        /// </summary>
        /// 
        public double? ValueDistributionMax
        {
            get { return m_ValueDistributionMax; }
        }

        /// <summary>
        /// ValueDistributionRelativeFrequency
        /// </summary>
        /// 
        public double ValueDistributionRelativeFrequency
        {
            get { return m_ValueDistributionRelativeFrequency; }
        }

        internal double CumulativeAmount
        {
            get { return m_CumulativeAmount; }
            set { m_CumulativeAmount = value; }
        }

        internal double Proportion
        {
            get { return m_Proportion; }
            set { m_Proportion = value; }
        }

        /// <summary>
        /// CurrentValue
        /// </summary>
        /// 
        [System.ComponentModel.Browsable(false)]
        public double? CurrentValue
        {
            get { return m_CurrentValue; }
        }

        /// <summary>
        /// Initializes this distribution value. This method must be called before sampling
        /// is performed (in other words, before calling the <c>Sample</c> method).
        /// </summary>
        /// <param name="provider">
        /// Indicates which <c>DistributionProvider</c> to use for iteration and timestep values.
        /// </param>
        /// 
        public void Initialize(DistributionProvider provider)
        {
            // Initialize draws only from built-in distributions. Sample, by contrast, goes through
            // provider.Sample and can also reach user-defined types.
            if (m_ValueDistributionTypeId.HasValue)
            {
                m_CurrentValue = provider.SampleKnownDistribution(m_ValueDistributionTypeId.Value, m_Value, m_ValueDistributionSD, m_ValueDistributionMin, m_ValueDistributionMax);
            }
            else
            {
                // Validate guarantees a mean when there is no type, so this cast succeeds for rows
                // loaded by the provider.
                m_CurrentValue = (double)m_Value;
            }
        }

        /// <summary>
        /// Samples this distribution value based on the specified iteration and timestep values
        /// and sampling frequency. If no sampling frequency is set, this distribution
        /// will only be sampled once prior to any call to this method; this value 
        /// will be used for all subsequent sampling in this scenario.
        /// </summary>
        /// <param name="iteration">
        /// The current iteration.
        /// </param>
        /// <param name="timestep">
        /// The current timestep.
        /// </param>
        /// <param name="provider">
        /// Indicates which <c>DistributionProvider</c> to use as the random number generator.
        /// </param>
        /// <param name="frequency">
        /// The distribution frequency.
        /// </param>
        /// 
        public double Sample(int iteration, int timestep, DistributionProvider provider, DistributionFrequency frequency)
        {
            if (m_ValueDistributionTypeId.HasValue)
            {
                // The value is redrawn only when its frequency matches the one passed or is
                // Always. Otherwise the previous draw is kept.
                if ((m_ValueDistributionFrequency == frequency) || (m_ValueDistributionFrequency == DistributionFrequency.Always))
                {
                    m_CurrentValue = provider.Sample(m_ValueDistributionTypeId.Value, m_Value, m_ValueDistributionSD, m_ValueDistributionMin, m_ValueDistributionMax, iteration, timestep);
                }
            }
       
            // This throws if Initialize was not called first and no draw has happened since.
            return (double)m_CurrentValue;
        }
    }

    /// <summary>
    /// Distribution Value Collection
    /// </summary>
    /// 
    public class DistributionValueCollection : System.Collections.ObjectModel.Collection<DistributionValue>
    {

    }

    /// <summary>
    /// This is a two-level index: distribution type id, then iteration and timestep, then the
    /// values stored in that slot.
    /// </summary>
    internal class DistributionValueMap
    {
        // Ex. (1, (3, (5, { <values> })))

        private readonly MultiLevelKeyMap1<SortedKeyMap2<DistributionValueCollection>> m_Data = new MultiLevelKeyMap1<SortedKeyMap2<DistributionValueCollection>>();

        public void AddValue(DistributionValue value)
        {
            // LEVEL 1 - distribution type id

            var level1Item = m_Data.GetItemExact(value.DistributionTypeId);

            if (level1Item == null)
            {
                // Backward search mode applies to lookups, which use GetItem rather than
                // GetItemExact, so the slot found can differ from the exact requested key.
                level1Item = new SortedKeyMap2<DistributionValueCollection>(SearchMode.Backward);
                m_Data.AddItem(value.DistributionTypeId, level1Item);
            }

            // LEVEL 2 - iteration/timestep

            var level2Item = level1Item.GetItemExact(value.Iteration, value.Timestep);

            if (level2Item == null)
            {
                level2Item = new DistributionValueCollection();
                level1Item.AddItem(value.Iteration, value.Timestep, level2Item);
            }

            // Duplicate keys are allowed. Rows in the same slot become candidates for weighted
            // selection.
            level2Item.Add(value);
        }

        public DistributionValueCollection GetValues(int distributionTypeId, int iteration, int timestep)
        {
            // LEVEL 1 - distribution type id

            var level1Item = m_Data.GetItem(distributionTypeId);

            // Null means the type has no rows at all. The caller turns this into an error message.
            if (level1Item == null) return null;

            // LEVEL 2 - iteration/timestep

            var level2Item = level1Item.GetItem(iteration, timestep);

            if (level2Item == null) return null;

            return level2Item;
        }
    }

    /// <summary>
    /// Represents an external variable value (includes information to determine which values are
    /// available for sampling and provides a property for the current sample).
    /// </summary>

    public sealed class ExternalVariableValue
    {
        private readonly int? m_Iteration = null;
        private readonly int? m_Timestep = null;
        private readonly int m_VariableTypeId = -1;
        private readonly double? m_VariableValue = null;
        private readonly int? m_DistributionTypeId = null;
        private readonly double? m_DistributionSD = null;
        private readonly double? m_DistributionMin = null;
        private readonly double? m_DistributionMax = null;
        private double? m_CurrentValue = null;
        private DistributionFrequency m_DistributionFrequency = DistributionFrequency.Always;

        /// <summary>
        /// Represents an external variable value.
        /// </summary>
        /// <param name="iteration">
        /// Enables the retrieval of distribution and external variable values that are
        /// iteration-specific.
        /// </param>
        /// <param name="timestep">
        /// Enables the retrieval of values that are timestep-specific.
        /// </param>
        /// <param name="externalVariableTypeId">
        /// The identification number of the assocated external variable type.
        /// </param>
        /// <param name="externalVariableValue">
        /// The associated value.
        /// </param>
        /// <param name="distributionTypeId">
        /// The identification number of the distribution type for the value.
        /// </param>
        /// <param name="distributionFrequency">
        /// The associated <c>DistributionFrequency</c>.
        /// </param>
        /// <param name="distributionSD">
        /// The standard deviation for the value distribution.
        /// </param>
        /// <param name="distributionMin">
        /// The minimum value for the value distribution.
        /// </param>
        /// <param name="distributionMax">
        /// The maximum value for the value distribution.
        /// </param>
        /// 
        public ExternalVariableValue(int? iteration, int? timestep, int externalVariableTypeId, double? externalVariableValue, int? distributionTypeId, DistributionFrequency? distributionFrequency, double? distributionSD, double? distributionMin, double? distributionMax)
        {
            m_Iteration = iteration;
            m_Timestep = timestep;
            m_VariableTypeId = externalVariableTypeId;
            m_VariableValue = externalVariableValue;
            m_DistributionTypeId = distributionTypeId;
            m_DistributionSD = distributionSD;
            m_DistributionMin = distributionMin;
            m_DistributionMax = distributionMax;

            if (distributionFrequency != null) m_DistributionFrequency = (DistributionFrequency)distributionFrequency;
        }

        /// <summary>
        /// Iteration
        /// </summary>
        ///
        public int? Iteration
        {
            get { return m_Iteration; }
        }

        /// <summary>
        /// Timestep
        /// </summary>
        /// 
        public int? Timestep
        {
            get { return m_Timestep; }
        }

        /// <summary>
        /// VariableValue
        /// </summary>
        /// 
        public double? VariableValue
        {
            get { return m_VariableValue; }
        }

        /// <summary>
        /// VariableTypeId
        /// </summary>
        /// 
        public int VariableTypeId
        {
            get { return m_VariableTypeId; }
        }

        /// <summary>
        /// DistributionTypeId
        /// </summary>
        /// 
        public int? DistributionTypeId
        {
            get { return m_DistributionTypeId; }
        }

        /// <summary>
        /// DistributionSD
        /// </summary>
        /// 
        public double? DistributionSD
        {
            get { return m_DistributionSD; }
        }

        /// <summary>
        /// DistributionMin
        /// </summary>
        /// 
        public double? DistributionMin
        {
            get { return m_DistributionMin; }
        }

        /// <summary>
        /// DistributionMax
        /// </summary>
        /// 
        public double? DistributionMax
        {
            get { return m_DistributionMax; }
        }

        /// <summary>
        /// CurrentValue
        /// </summary>
        /// 
        [System.ComponentModel.Browsable(false)]
        public double? CurrentValue
        {
            get { return m_CurrentValue; }
        }

        /// <summary>
        /// Initializes this external variable value. This method must be called before sampling
        /// is performed (in other words, before calling the <c>Sample</c> method).
        /// </summary>
        /// <param name="provider">
        /// Indicates which <c>DistributionProvider</c> to use for iteration and timestep values.
        /// </param>
        /// 
        public void Initialize(DistributionProvider provider)
        {
            // This follows the same rule as DistributionValue.Initialize. Validate guarantees a
            // value when there is no distribution type.
            if (m_DistributionTypeId.HasValue)
            {
                m_CurrentValue = provider.SampleKnownDistribution(m_DistributionTypeId.Value, m_VariableValue, m_DistributionSD, m_DistributionMin, m_DistributionMax);
            }
            else
            {
                m_CurrentValue = (double)m_VariableValue;
            }
        }

        /// <summary>
        /// Samples this external variable value based on the specified iteration and timestep values
        /// and sampling frequency. If no sampling frequency is set, this distribution
        /// will only be sampled once prior to any call to this method; this value 
        /// will be used for all subsequent sampling in this scenario.
        /// </summary>
        /// <param name="iteration">
        /// The current iteration.
        /// </param>
        /// <param name="timestep">
        /// The current timestep.
        /// </param>
        /// <param name="provider">
        /// Indicates which <c>DistributionProvider</c> to use as the random number generator.
        /// </param>
        /// <param name="frequency">
        /// The distribution frequency.
        /// </param>
        /// 
        public double Sample(int iteration, int timestep, DistributionProvider provider, DistributionFrequency frequency)
        {
            if (m_DistributionTypeId.HasValue)
            {
                // The frequency rule matches DistributionValue.Sample: the value is redrawn on a
                // matching frequency or on Always, and otherwise kept.
                if ((m_DistributionFrequency == frequency) || (m_DistributionFrequency == DistributionFrequency.Always))
                {
                    m_CurrentValue = provider.Sample(m_DistributionTypeId.Value, m_VariableValue, m_DistributionSD, m_DistributionMin, m_DistributionMax, iteration, timestep);
                }
            }

            return (double)m_CurrentValue;
        }
    }

    /// <summary>
    /// External Variable Value Collection
    /// </summary>
    /// 
    public class ExternalVariableValueCollection : System.Collections.ObjectModel.Collection<ExternalVariableValue>
    {

    }
}
