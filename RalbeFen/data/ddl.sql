-- 새 게임의 테이블: ExecuteDDL이 줄을 이어 붙여 ';'로 끝나는 줄마다 실행한다.
CREATE TABLE 플레이어 (플레이어이름 VARCHAR2(200), 플레이타임 NUMBER, 틱단위 NUMBER);
CREATE TABLE 마을 (마을이름 VARCHAR2(200), 나무 NUMBER, 광석 NUMBER, 곡식 NUMBER, 어류 NUMBER, 가축 NUMBER, 상류층 NUMBER, 중산층 NUMBER, 서민층 NUMBER, 위치X NUMBER, 위치Y NUMBER, 이미지 VARCHAR2(200), 상류층인구증감율 NUMBER, 중산층인구증감율 NUMBER, 서민층인구증감율 NUMBER);
CREATE TABLE 상단 (상단이름 VARCHAR2(200), 플레이어이름 VARCHAR2(200), 소지금 NUMBER);
CREATE TABLE 상품 (상품이름 VARCHAR2(200), 상류층변화율 NUMBER, 중산층변화율 NUMBER, 서민층변화율 NUMBER, 상류층인당소모율 NUMBER, 중산층인당소모율 NUMBER, 하류층인당소모율 NUMBER, 무게 NUMBER, 이미지 VARCHAR2(200));
CREATE TABLE 레시피 (완성품이름 VARCHAR2(200), 재료이름 VARCHAR2(200), 재료소모율 NUMBER, 인시 NUMBER, 제작임금 NUMBER);
CREATE TABLE 사업장 (사업장이름 VARCHAR2(200), 소유상단이름 VARCHAR2(200), 마을이름 VARCHAR2(200), 근로자수 NUMBER, 생산품 VARCHAR2(200));
CREATE TABLE 시장보유량 (마을이름 VARCHAR2(200), 상품이름 VARCHAR2(200), 수량 NUMBER, 시장가격 NUMBER);
CREATE TABLE 이동수단 (이동수단이름 VARCHAR2(200), 이동속도 NUMBER, 적재량 NUMBER, 거리당가격 NUMBER);
CREATE TABLE 상행 (상행일련번호 NUMBER, 출발마을 VARCHAR2(200), 도착마을 VARCHAR2(200), 상단이름 VARCHAR2(200), 이동거리 NUMBER, 이동수단 VARCHAR2(200));
CREATE TABLE 상행상품 (상행일련번호 NUMBER, 상품이름 VARCHAR2(200), 수량 NUMBER);
