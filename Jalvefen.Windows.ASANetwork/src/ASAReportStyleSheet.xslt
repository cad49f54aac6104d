<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the parameters of a completed Konfort service into the ASA network's report document
     (XSLT 1.0). The input document is empty: everything comes in as parameters. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>
  <xsl:param name="COUNTRY"/>
  <xsl:param name="LANGUAGE"/>
  <xsl:param name="CUSTOMER_FIRST_NAME"/>
  <xsl:param name="CUSTOMER_LAST_NAME"/>
  <xsl:param name="WORKSHOP_NAME"/>
  <xsl:param name="WORKSHOP_ADDRESS"/>
  <xsl:param name="WORKSHOP_CITY"/>
  <xsl:param name="WORKSHOP_PHONE"/>
  <xsl:param name="WORKSHOP_FAX"/>
  <xsl:param name="LICENSE_PLATE"/>
  <xsl:param name="VEHICLE_MANUFACTURER"/>
  <xsl:param name="VEHICLE_MODEL"/>
  <xsl:param name="VEHICLE_TYPE"/>
  <xsl:param name="VEHICLE_VIN"/>
  <xsl:param name="VEHICLE_KBA2"/>
  <xsl:param name="VEHICLE_KBA3"/>
  <xsl:param name="VEHICLE_ODOMETER"/>
  <xsl:param name="SERVICE_DESCRIPTION_TITLE"/>
  <xsl:param name="DEVICE_TYPE"/>
  <xsl:param name="KONFORT_MODEL_NAME"/>
  <xsl:param name="KONFORT_FW_VERSION"/>
  <xsl:param name="TEST_START_DATE"/>
  <xsl:param name="TEST_END_DATE"/>
  <xsl:param name="REFRIGERANT_STRING"/>
  <xsl:param name="REFRIGERANT_TYPE"/>
  <xsl:param name="REFRIGERANT_RESULT_STRING"/>
  <xsl:param name="REFRIGERANT_RESULT_VALUE"/>
  <xsl:param name="RECOVERED_REFRIGERANT_TITLE_STRING"/>
  <xsl:param name="RECOVERED_REFRIGERANT_QUANTITY"/>
  <xsl:param name="RECOVERED_OIL_STRING"/>
  <xsl:param name="RECOVERED_OIL_QUANTITY"/>
  <xsl:param name="RECOVERY_RESULT_STRING"/>
  <xsl:param name="RECOVERY_RESULT_VALUE"/>
  <xsl:param name="VACUUM_TITLE_STRING"/>
  <xsl:param name="UNDERPRESSURE_STRING"/>
  <xsl:param name="UNDERPRESSURE_VALUE"/>
  <xsl:param name="VACUUM_TIME_STRING"/>
  <xsl:param name="VACUUM_TIME_VALUE"/>
  <xsl:param name="REFILLING_TITLE_STRING"/>
  <xsl:param name="NEW_REFRIGERANT_INJECTED_STRING"/>
  <xsl:param name="NEW_REFRIGERANT_INJECTED_VALUE"/>
  <xsl:param name="NEW_OIL_QUANTITY_STRING"/>
  <xsl:param name="NEW_OIL_QUANTITY_VALUE"/>
  <xsl:param name="UV_CONTRAST_INJECTED_QUANTITY_STRING"/>
  <xsl:param name="UV_CONTRAST_INJECTED_QUANTITY_VALUE"/>
  <xsl:param name="OPERATOR"/>
  <xsl:param name="AC_CHECK_RESULT"/>
  <xsl:param name="CAR_TEMP_AFTER_SERVICE"/>
  <xsl:param name="OUTSIDE_TEMP_AFTER_SERVICE"/>
  <xsl:template match="/">
    <ServiceReport country="{$COUNTRY}" language="{$LANGUAGE}">
      <Customer>
        <FirstName><xsl:value-of select="$CUSTOMER_FIRST_NAME"/></FirstName>
        <LastName><xsl:value-of select="$CUSTOMER_LAST_NAME"/></LastName>
      </Customer>
      <Workshop>
        <Name><xsl:value-of select="$WORKSHOP_NAME"/></Name>
        <Address><xsl:value-of select="$WORKSHOP_ADDRESS"/></Address>
        <City><xsl:value-of select="$WORKSHOP_CITY"/></City>
        <Phone><xsl:value-of select="$WORKSHOP_PHONE"/></Phone>
        <Fax><xsl:value-of select="$WORKSHOP_FAX"/></Fax>
      </Workshop>
      <Vehicle>
        <LicensePlate><xsl:value-of select="$LICENSE_PLATE"/></LicensePlate>
        <Manufacturer><xsl:value-of select="$VEHICLE_MANUFACTURER"/></Manufacturer>
        <Model><xsl:value-of select="$VEHICLE_MODEL"/></Model>
        <Type><xsl:value-of select="$VEHICLE_TYPE"/></Type>
        <VIN><xsl:value-of select="$VEHICLE_VIN"/></VIN>
        <KBA2><xsl:value-of select="$VEHICLE_KBA2"/></KBA2>
        <KBA3><xsl:value-of select="$VEHICLE_KBA3"/></KBA3>
        <Odometer><xsl:value-of select="$VEHICLE_ODOMETER"/></Odometer>
      </Vehicle>
      <Service title="{$SERVICE_DESCRIPTION_TITLE}">
        <Device><Label><xsl:value-of select="$DEVICE_TYPE"/></Label><Model><xsl:value-of select="$KONFORT_MODEL_NAME"/></Model><Firmware><xsl:value-of select="$KONFORT_FW_VERSION"/></Firmware></Device>
        <Start><xsl:value-of select="$TEST_START_DATE"/></Start>
        <End><xsl:value-of select="$TEST_END_DATE"/></End>
        <Operator><xsl:value-of select="$OPERATOR"/></Operator>
        <Refrigerant><Label><xsl:value-of select="$REFRIGERANT_STRING"/></Label><Value><xsl:value-of select="$REFRIGERANT_TYPE"/></Value></Refrigerant>
        <Item><Label><xsl:value-of select="$REFRIGERANT_RESULT_STRING"/></Label><Value><xsl:value-of select="$REFRIGERANT_RESULT_VALUE"/></Value></Item>
      </Service>
      <Recovery title="{$RECOVERED_REFRIGERANT_TITLE_STRING}">
        <Item><Label><xsl:value-of select="$RECOVERED_REFRIGERANT_TITLE_STRING"/></Label><Value><xsl:value-of select="$RECOVERED_REFRIGERANT_QUANTITY"/></Value></Item>
        <Item><Label><xsl:value-of select="$RECOVERED_OIL_STRING"/></Label><Value><xsl:value-of select="$RECOVERED_OIL_QUANTITY"/></Value></Item>
        <Item><Label><xsl:value-of select="$RECOVERY_RESULT_STRING"/></Label><Value><xsl:value-of select="$RECOVERY_RESULT_VALUE"/></Value></Item>
      </Recovery>
      <Vacuum title="{$VACUUM_TITLE_STRING}">
        <Item><Label><xsl:value-of select="$UNDERPRESSURE_STRING"/></Label><Value><xsl:value-of select="$UNDERPRESSURE_VALUE"/></Value></Item>
        <Item><Label><xsl:value-of select="$VACUUM_TIME_STRING"/></Label><Value><xsl:value-of select="$VACUUM_TIME_VALUE"/></Value></Item>
      </Vacuum>
      <Refilling title="{$REFILLING_TITLE_STRING}">
        <Item><Label><xsl:value-of select="$NEW_REFRIGERANT_INJECTED_STRING"/></Label><Value><xsl:value-of select="$NEW_REFRIGERANT_INJECTED_VALUE"/></Value></Item>
        <Item><Label><xsl:value-of select="$NEW_OIL_QUANTITY_STRING"/></Label><Value><xsl:value-of select="$NEW_OIL_QUANTITY_VALUE"/></Value></Item>
        <Item><Label><xsl:value-of select="$UV_CONTRAST_INJECTED_QUANTITY_STRING"/></Label><Value><xsl:value-of select="$UV_CONTRAST_INJECTED_QUANTITY_VALUE"/></Value></Item>
      </Refilling>
      <Check>
        <Result><xsl:value-of select="$AC_CHECK_RESULT"/></Result>
        <CarTemperature><xsl:value-of select="$CAR_TEMP_AFTER_SERVICE"/></CarTemperature>
        <OutsideTemperature><xsl:value-of select="$OUTSIDE_TEMP_AFTER_SERVICE"/></OutsideTemperature>
      </Check>
    </ServiceReport>
  </xsl:template>
</xsl:stylesheet>
